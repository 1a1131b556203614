/*
 * Represents a WSDL message as its name plus an ordered, read-only list of parts. A message comes
 * either from its XML element, where every part child is parsed at once, or from a name alone as a
 * placeholder with HasDefinition false and no parts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;
using System.Collections.ObjectModel;

namespace Lorvirix.Web
{
    public class WsdlMessage
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _hasDefinition;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XName _name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReadOnlyCollection<WsdlPart> _parts;

        /// <summary>
        /// Placeholder for a message name with no definition; Parts is empty rather than null.
        /// </summary>
        internal WsdlMessage(WsdlDocument document, XName name)
        {
            _name = name;
            _hasDefinition = false;
            _parts = new ReadOnlyCollection<WsdlPart>(Array.Empty<WsdlPart>());
        }

        /// <summary>
        /// Throws ArgumentException when the name attribute is absent; a part that fails to parse
        /// aborts the whole message with its exception.
        /// </summary>
        internal WsdlMessage(WsdlDocument document, XElement element)
        {
            XAttribute attrName = element.Attribute("name");
            if (attrName == null)
            {
                throw new ArgumentException("Attribute 'name' is missing.");
            }
            _name = attrName.Value;

            var parts = new List<WsdlPart>();

            // Parts keep document order.
            foreach (var part in element.Elements(WsdlElementNames.PartName))
            {
                parts.Add(new WsdlPart(document, part));
            }

            _hasDefinition = true;
            _parts = new ReadOnlyCollection<WsdlPart>(parts);
        }

        public bool HasDefinition => _hasDefinition;
        public XName Name => _name;
        public ReadOnlyCollection<WsdlPart> Parts => _parts;

        /// <summary>
        /// Gives the name and the part count, for example "GetDataRequest - 2".
        /// </summary>
        public override string ToString() => Name + " - " + (Parts?.Count ?? 0);
    }
}
