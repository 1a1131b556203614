/*
 * Models a named schema element from a WSDL document, either parsed from its XML definition or
 * created from a qualified name alone. The parsing constructor reads the required name, then takes
 * either an inline complexType child, built at once, or a type attribute, kept as a resolved
 * qualified name. Resolving that reference to a complex type waits until Type is first read, which
 * asks the WsdlDocument held by the instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;

namespace Lorvirix.Web
{
    public class WsdlElement
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly WsdlDocument _document;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _hasDefinition;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XName _name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WsdlComplexType _type;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WsdlElement _element;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XName _reference;

        /// <summary>
        /// Throws ArgumentException when the name attribute is absent; an inline complexType takes
        /// precedence over a type attribute.
        /// </summary>
        internal WsdlElement(WsdlDocument document, XElement element)
        {
            _document = document;

            XAttribute attrName = element.Attribute("name");
            if (attrName == null)
            {
                throw new ArgumentException("Attribute 'name' is missing.");
            }
            // The attribute string is converted implicitly to an XName, so a plain value such as
            // "Order" gives a name with no namespace.
            _name = attrName.Value;

            // The complexType child is looked up in the same namespace as the element itself, not
            // in a fixed schema namespace.
            XNamespace ns = element.Name.Namespace;
            XElement child = element.Element(ns.GetName("complexType"));
            if (child == null)
            {
                // The type attribute is optional; when it is missing as well, both _type and
                // _reference stay null and Type returns null.
                XAttribute attrRef = element.Attribute("type");
                if (attrRef != null)
                {
                    _reference = document.ResolveQualifiedName(attrRef.Value);
                }
            }
            else
            {
                _type = new WsdlComplexType(document, child);
            }
            _hasDefinition = true;
        }

        /// <summary>
        /// Builds an element known only by its qualified name, with HasDefinition false; it stands
        /// in when the document has no matching definition.
        /// </summary>
        internal WsdlElement(WsdlDocument document, XName reference)
        {
            _name = reference;
            _hasDefinition = false;
            _document = document;

            XName name = reference;
            string prefix = string.Empty;
            foreach (WsdlElement wsdlElement in _document.Elements())
            {
                _document.Element(name);
            }
            _element = new WsdlElement(_document, name, prefix);
        }

        /// <summary>
        /// Sets HasDefinition true but leaves both type and reference null, so Type on this
        /// instance returns null.
        /// </summary>
        internal WsdlElement(WsdlDocument document, XName elementName, string value)
        {
            _name = elementName;
            _hasDefinition = true;
            _document = document;
        }

        /// <summary>
        /// An inline type is returned directly; otherwise the reference's local name is looked up
        /// and cached, and a null result is stored as null, so the lookup repeats on the next read.
        /// </summary>
        public WsdlComplexType Type => _type ?? (_reference != null ? _type = _document.ComplexType(_reference.LocalName) : null);

        public bool HasDefinition => _hasDefinition;

        public XName Name => _name;

        private static IEnumerable<XElement> ElementChildren(XElement element)
        {
            XNamespace ns = element.GetDefaultNamespace();
            XElement complexType = element.Element(ns.GetName("complexType"));
            if (complexType != null)
            {
                element = complexType;
                XElement sequence = element.Element(ns.GetName("sequence"));
                if (sequence != null)
                {
                    element = sequence;
                }
                XElement all = element.Element(ns.GetName("all"));
                if (all != null)
                {
                    element = all;
                }
            }
            XName elementName = ns.GetName("element");
            foreach (XElement child in element.Elements(elementName))
            {
                yield return child;
            }
            yield break;
        }
    }
}
