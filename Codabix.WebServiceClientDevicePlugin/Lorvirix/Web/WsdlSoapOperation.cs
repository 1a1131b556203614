/*
 * Reads a SOAP operation element: the namespace of the element's own name and its optional
 * soapAction and style attributes.
 */
using System.Diagnostics;
using System.Xml.Linq;

namespace Lorvirix.Web
{
    public class WsdlSoapOperation
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string? operationNamespace;


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string soapAction;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string style;

        internal WsdlSoapOperation(XElement element)
        {
            this.operationNamespace = element.Name.Namespace.ToString();
            // SoapAction is null when the attribute is missing, and an empty attribute stays an
            // empty string.
            this.soapAction = element.Attribute("soapAction")?.Value;

            var style = element.Attribute("style");
            // Style is null when the attribute is absent.
            this.style = style == null ? null : style.Value;
        }

        public string? Namespace => this.operationNamespace;

        public string SoapAction => this.soapAction;

        public string Style => this.style;
    }
}
