/*
 * Represents one part of a WSDL message, naming the element or type that carries its data. The
 * parsing constructor resolves the part's name and its element reference through the WsdlDocument;
 * the Part property turns that reference into a WsdlElement on first read and caches it, falling
 * back to a placeholder element when the document has no definition.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;

namespace Lorvirix.Web
{
    public class WsdlPart
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly WsdlDocument _document;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XName _nameElement;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WsdlElement _element;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _hasDefinition;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XName _name;

        /// <summary>
        /// Placeholder part known only by name, with HasDefinition false and no element reference.
        /// </summary>
        internal WsdlPart(WsdlDocument document, XName name)
        {
            _name = name;

            _document = document;
            _nameElement = null;
            _hasDefinition = false;
        }

        /// <summary>
        /// Throws ArgumentException when the name attribute is missing or when neither type nor
        /// element is present.
        /// </summary>
        internal WsdlPart(WsdlDocument document, XElement element)
        {
            _document = document;

            XAttribute attrName = element.Attribute("name");
            if (attrName == null)
            {
                throw new ArgumentException("Attribute 'name' is missing.");
            }

            _name = document.ResolveQualifiedName(attrName.Value);

            // The type attribute is checked first, so when both are present the element attribute
            // is ignored.
            XAttribute attrElement = element.Attribute("type");
            if (attrElement == null)
            {
                attrElement = element.Attribute("element");
            }
            if (attrElement == null)
            {
                throw new ArgumentException("Attribute 'element' is missing.");
            }

            _nameElement = document.ResolveQualifiedName(attrElement.Value);
            _hasDefinition = true;
        }

        public bool HasDefinition => _hasDefinition;

        public XName Name => _name;

        public WsdlElement Part
        {
            get
            {
                // Resolved once and cached; a reference the document cannot find produces a
                // placeholder WsdlElement built from the name, so later reads skip the lookup.
                if (_element == null)
                {
                    _element = _document.Element(_nameElement);
                    if (_element == null)
                    {
                        _element = new WsdlElement(_document, _nameElement);
                    }
                }

                return _element;
            }
        }
    }
}
