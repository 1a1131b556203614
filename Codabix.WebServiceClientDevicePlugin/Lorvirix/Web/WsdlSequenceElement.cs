/*
 * Captures one element entry of a schema sequence: its name, reference, type, inline simple type
 * and occurrence and nillable settings. Everything is read in the constructor; ref and type values
 * are resolved to qualified names through the WsdlDocument, while the other attributes are kept as
 * raw strings.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;

namespace Lorvirix.Web
{
    public class WsdlSequenceElement
    {
        /// <summary>
        /// Raw attribute text such as "unbounded" or "1"; null when absent, with no schema default
        /// filled in.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _maxOccurs;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _minOccurs;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _nillable;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XName _reference;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly WsdlSimpleType _simpleType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XName _type;

        /// <summary>
        /// Every attribute is optional here, so Name is null for an entry that has only a ref.
        /// </summary>
        internal WsdlSequenceElement(WsdlDocument document, XElement element)
        {
            _name = element.Attribute("name")?.Value;
            XAttribute attrReference = element.Attribute("ref");
            if (attrReference != null)
            {
                _reference = document.ResolveQualifiedName(attrReference.Value);
            }

            // The inline simpleType is looked up in the fixed schema namespace from WsdlDocument,
            // not in the namespace of the element being read.
            XNamespace nsSchema = WsdlDocument.SchemaNamespace;
            XAttribute attrType = element.Attribute("type");
            XElement elemSimpleType = element.Element(nsSchema.GetName("simpleType"));
            // An inline simpleType and a type attribute are read independently, so both properties
            // can be set at once.
            if (elemSimpleType != null)
            {
                _simpleType = new WsdlSimpleType(document, elemSimpleType);
            }

            if (attrType != null)
            {
                _type = document.ResolveQualifiedName(attrType.Value);
            }

            // No numeric parsing happens here; callers must interpret these strings, including
            // "unbounded" for maxOccurs.
            _minOccurs = element.Attribute("minOccurs")?.Value;
            _maxOccurs = element.Attribute("maxOccurs")?.Value;
            _nillable = element.Attribute("nillable")?.Value;
        }

        public string MaxOccurs => _maxOccurs;
        public string MinOccurs => _minOccurs;
        public string Name => _name;
        public string Nillable => _nillable;
        public XName Reference => _reference;
        public WsdlSimpleType SimpleType => _simpleType;
        public XName Type => _type;
    }
}
