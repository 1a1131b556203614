/*
 * Reads one XML Schema complexType element into its name and a read-only list of the xs:element
 * declarations beneath it, each built against the owning WsdlDocument.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Lorvirix.Web
{
    public class WsdlComplexType
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string name;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReadOnlyCollection<WsdlSequenceElement> elements;

        internal WsdlComplexType(WsdlDocument document, XElement element)
        {
            // Null when there is no name attribute; WsdlDocument.ComplexType then never matches
            // this type.
            name = element.Attribute("name")?.Value;
            XElement[] array = element.Descendants().ToArray();
            XNamespace schemaNamespace = WsdlDocument.SchemaNamespace;
            List<WsdlSequenceElement> list = new List<WsdlSequenceElement>();
            // Elements() on the descendant array yields xs:element children of every descendant,
            // so it collects elements nested two or more levels down (such as inside a sequence)
            // but never a direct child.
            foreach (XElement item in array.Elements(schemaNamespace.GetName("element")))
            {
                list.Add(new WsdlSequenceElement(document, item));
            }
            elements = new ReadOnlyCollection<WsdlSequenceElement>(list);
        }

        public string Name => name;

        public ReadOnlyCollection<WsdlSequenceElement> Elements => elements;
    }
}
