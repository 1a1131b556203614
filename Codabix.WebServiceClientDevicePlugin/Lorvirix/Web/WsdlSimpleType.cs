/*
 * Reads a schema simple type from its XML element: the base type of its restriction and its length
 * and inclusive bound facets, each exposed through a read-only property. Facet values stay as the
 * raw strings from the value attributes, and any facet that is absent stays null.
 */
using System.Diagnostics;
using System.Xml.Linq;

namespace Lorvirix.Web
{
    public class WsdlSimpleType
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XName restritctionName;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string length;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string minLength;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string maxInclusive;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string minInclusive;

        internal WsdlSimpleType(WsdlDocument document, XElement element)
        {
            // Restriction gathering
            XElement? restriction = null;
            XAttribute? restrictionBase = null;
            var schema = WsdlDocument.SchemaNamespace;

            // Every child element is treated as the restriction, so with several children the last
            // one's facets overwrite earlier ones; with no children every field stays null.
            foreach (var subElement in element.Elements())
            {
                restriction = subElement;
                restrictionBase = restriction.Attribute("base");

                if (restrictionBase != null)
                {
                    // The base attribute's text is resolved into an XName by the owning document;
                    // without a base attribute, Restriction keeps an earlier child's value or
                    // null.
                    this.restritctionName = document.ResolveQualifiedName(restrictionBase.Value);
                }

                // restriction details
                this.length = restriction?.Element(schema.GetName("maxLength"))?.Attribute("value")?.Value ?? restriction?.Element(schema.GetName("length"))?.Attribute("value")?.Value;
                // MaxLength above prefers a maxLength facet and falls back to a fixed length
                // facet, so a restriction with only length="8" yields MaxLength "8".
                this.minLength = restriction?.Element(schema.GetName("minLength"))?.Attribute("value")?.Value;
                this.maxInclusive = restriction?.Element(schema.GetName("maxInclusive"))?.Attribute("value")?.Value;
                this.minInclusive = restriction?.Element(schema.GetName("minInclusive"))?.Attribute("value")?.Value;
            }
        }

        public XName Restriction => this.restritctionName;

        public string MaxLength => this.length;

        public string MinLength => this.minLength;

        public string MaxInclusive => this.maxInclusive;

        public string MinInclusive => this.minInclusive;
    }
}
