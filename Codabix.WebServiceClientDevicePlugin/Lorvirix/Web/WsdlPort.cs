/*
 * Represents a WSDL port: a named endpoint tied to a binding and to a list of address entries. The
 * constructor requires the name and binding attributes and wraps every child element as a
 * WsdlSoapAdress. The binding is stored as a qualified name and resolved through the WsdlDocument
 * on first read of Binding, which caches either the found binding or a placeholder built from the
 * name.
 */
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;

namespace Lorvirix.Web
{
    public class WsdlPort
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly WsdlDocument _document;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XName _nameBinding;
        /// <summary>
        /// Filled lazily by Binding; null until that property is first read.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WsdlBinding _binding;
        /// <summary>
        /// Kept as the raw attribute string, unlike the XName names of the other WSDL types.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReadOnlyCollection<WsdlSoapAdress> _adresses;

        /// <summary>
        /// Throws ArgumentException when the name or binding attribute is missing.
        /// </summary>
        internal WsdlPort(WsdlDocument document, XElement element)
        {
            _document = document;

            XAttribute attrName = element.Attribute("name");
            if (attrName == null)
            {
                throw new ArgumentException("Attribute 'name' is missing.");
            }
            _name = attrName.Value;

            XAttribute attrBinding = element.Attribute("binding");
            if (attrBinding == null)
            {
                throw new ArgumentException("Attribute 'binding' is missing.");
            }
            _nameBinding = document.ResolveQualifiedName(attrBinding.Value);

            var addresses = new List<WsdlSoapAdress>();
            // Every child element is wrapped, whatever its name or namespace, and order is kept.
            foreach (var e in element.Elements())
            {
                addresses.Add(new WsdlSoapAdress(e));
            }
            _adresses = new ReadOnlyCollection<WsdlSoapAdress>(addresses);
        }

        public string Name => _name;

        public WsdlBinding Binding
        {
            get
            {
                // The lookup runs only on the first read; a binding name with no definition gets a
                // placeholder WsdlBinding that is cached like a found one.
                if (_binding == null)
                {
                    _binding = _document.Binding(_nameBinding);
                    if (_binding == null)
                    {
                        _binding = new WsdlBinding(_document, _nameBinding);
                    }
                }

                return _binding;
            }
        }

        public ReadOnlyCollection<WsdlSoapAdress> SoapAdresses => _adresses;
    }
}
