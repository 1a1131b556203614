/*
 * Represents a WSDL service with its name, optional documentation text and its ports. The
 * constructor reads everything at once and builds a WsdlPort for each port child in document
 * order; each port resolves its binding lazily through the WsdlDocument passed in.
 */
using System.Collections.ObjectModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Linq;

namespace Lorvirix.Web
{
    public class WsdlService
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _name;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string _documentation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ReadOnlyCollection<WsdlPort> _ports;

        /// <summary>
        /// Throws ArgumentException when the name attribute is absent; an invalid port aborts
        /// construction with its own exception.
        /// </summary>
        internal WsdlService(WsdlDocument document, XElement element)
        {
            XAttribute attrName = element.Attribute("name");
            if (attrName == null)
            {
                throw new ArgumentException("Attribute 'name' is missing.");
            }

            _name = attrName.Value;
            _documentation = null;

            // Takes the first documentation child only; its Value joins all nested text, and the
            // field stays null when there is none.
            _documentation = element.Element(WsdlElementNames.DocumentationName)?.Value;

            var ports = new List<WsdlPort>();

            foreach (var port in element.Elements(WsdlElementNames.PortName))
            {
                ports.Add(new WsdlPort(document, port));
            }

            // Empty when the service has no port children, never null.
            _ports = new ReadOnlyCollection<WsdlPort>(ports);
        }

        public string Name => _name;
        public string Documentation => _documentation;
        public ReadOnlyCollection<WsdlPort> Ports => _ports;
    }
}
