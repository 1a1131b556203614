/*
 * Records that a settings item, identified by a Guid, was created, deleted or updated, and
 * converts that record to and from XML. ToXElement writes a CodabixSettingsChange element with the
 * Guid in hyphenated D form and the type as its enum name, and Create parses those two attributes
 * back. The static Created, Deleted and Updated helpers build instances directly.
 */
using System;
using System.Diagnostics;
using System.Xml.Linq;

namespace Codabix.Configuration
{
    public class CodabixSettingsChange
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Guid identifier;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixSettingsChangeType type;

        public CodabixSettingsChange(Guid identifier, CodabixSettingsChangeType type)
        {
            this.identifier = identifier;
            this.type = type;
        }

        public Guid Identifier => identifier;

        public bool IsCreated => type == CodabixSettingsChangeType.Created;

        public bool IsDeleted => type == CodabixSettingsChangeType.Deleted;

        public bool IsUpdated => type == CodabixSettingsChangeType.Updated;

        public CodabixSettingsChangeType Type => type;

        /// <summary>
        /// Both attributes are required, and a missing one raises ArgumentException. An unknown
        /// type name, matched case-sensitively, or a malformed Guid makes the parse calls throw.
        /// </summary>
        public static CodabixSettingsChange Create(XElement element)
        {
            Lorvirix.Guard.DenyNull(element, nameof(element));
            var identifierAttribute = element.Attribute(nameof(Identifier));
            if (identifierAttribute == null)
            {
                throw new ArgumentException("Element does not have Identifier attribute");
            }
            var typeAttribute = element.Attribute(nameof(Type)); ;
            if (typeAttribute == null)
            {
                throw new ArgumentException("Element does either not have Type or IsCreated attribute");
            }
            var type = (CodabixSettingsChangeType)Enum.Parse(typeof(CodabixSettingsChangeType), typeAttribute.Value);
            return new CodabixSettingsChange(Guid.Parse(identifierAttribute.Value), type);
        }

        public static CodabixSettingsChange Created(Guid identifier)
        {
            return new CodabixSettingsChange(identifier, CodabixSettingsChangeType.Created);
        }

        public static CodabixSettingsChange Deleted(Guid identifier)
        {
            return new CodabixSettingsChange(identifier, CodabixSettingsChangeType.Deleted);
        }

        public static CodabixSettingsChange Updated(Guid identifier)
        {
            return new CodabixSettingsChange(identifier, CodabixSettingsChangeType.Updated);
        }

        /// <summary>
        /// Formats the type name followed by the Guid in parentheses, using the same hyphenated D
        /// form that ToXElement uses.
        /// </summary>
        public override string ToString()
        {
            return String.Format("{0} ({1})", type, identifier.ToString("D"));
        }

        /// <summary>
        /// The element is named after the class, but Create does not check the name, so any element
        /// with the two attributes is accepted.
        /// </summary>
        public XElement ToXElement()
        {
            return new XElement(nameof(CodabixSettingsChange),
                new XAttribute(nameof(Identifier), identifier.ToString("D")),
                new XAttribute(nameof(Type), type));
        }
    }
}
