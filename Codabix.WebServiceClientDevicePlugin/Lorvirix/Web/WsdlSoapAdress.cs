/*
 * Reads the location of a SOAP address element and the namespace of the element itself.
 */
using System.Diagnostics;
using System;
using System.Xml.Linq;

namespace Lorvirix.Web
{
    public class WsdlSoapAdress
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string location;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string? @namespace;

        internal WsdlSoapAdress(XElement element)
        {
            var location = element.Attribute("location");

            // An address without a location attribute is rejected with ArgumentException.
            if (location == null)
            {
                throw new ArgumentException("Soap Port does not contain any location");
            }

            this.location = location.Value;
            // The namespace is taken from the element's own name, and is an empty string when the
            // element has none.
            this.@namespace = element.Name.Namespace.ToString();
        }

        public string Location => this.location;

        public string? Namespace => this.@namespace;

    }
}
