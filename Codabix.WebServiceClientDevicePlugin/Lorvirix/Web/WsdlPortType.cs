/*
 * Represents a WSDL port type as a name and the read-only list of its operations. Operations are
 * parsed eagerly from the XML element, while the name-only constructor yields a placeholder with
 * HasDefinition false and no operations. Each operation resolves its messages lazily through the
 * WsdlDocument passed to this constructor.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;
using System.Collections.ObjectModel;

namespace Lorvirix.Web
{
    public class WsdlPortType
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly bool _hasDefinition;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly XName _name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReadOnlyCollection<WsdlOperation> _operations;

        /// <summary>
        /// Needs no document, since a placeholder has no operations to resolve; Operations is empty
        /// rather than null.
        /// </summary>
        internal WsdlPortType(XName name)
        {
            _name = name;
            _hasDefinition = false;
            _operations = new ReadOnlyCollection<WsdlOperation>(Array.Empty<WsdlOperation>());
        }

        /// <summary>
        /// Throws ArgumentException when the name attribute is absent; an invalid operation child
        /// aborts construction with its own exception.
        /// </summary>
        internal WsdlPortType(WsdlDocument document, XElement element)
        {
            XAttribute attrName = element.Attribute("name");
            if (attrName == null)
            {
                throw new ArgumentException("Attribute 'name' is missing.");
            }

            _name = attrName.Value;

            var operations = new List<WsdlOperation>();

            // Operations keep document order.
            foreach (var operation in element.Elements(WsdlElementNames.OperationElementName))
            {
                operations.Add(new WsdlOperation(document, operation));
            }

            _hasDefinition = true;
            _operations = new ReadOnlyCollection<WsdlOperation>(operations);
        }

        public bool HasDefinition => _hasDefinition;

        public XName Name => _name;

        public ReadOnlyCollection<WsdlOperation> Operations => _operations;

        /// <summary>
        /// Shows only the local name, leaving out any namespace.
        /// </summary>
        public override string ToString() => Name.LocalName;
    }
}
