using System.IO;
using System.Net;

namespace Codabix.HttpHandler
{
    /// <summary>
    /// The status line and headers go out once HasStarted is true, so StatusCode, ContentType and
    /// ContentLength must be set before that point. AppendHeader adds a line rather than replacing
    /// one, so two calls send the header twice.
    /// </summary>
    public interface ICodabixHttpResponse
    {
        /// <summary>
        /// Provides the ability to manually specify the Content-Length header value.
        /// </summary>
        long? ContentLength { get; set; }

        /// <summary>
        /// Gets the Content-Type header value.
        /// </summary>
        string ContentType { get; set; }

        /// <summary>
        /// Gets whether the status line and response headers have already been sent to the client.
        /// </summary>
        bool HasStarted { get; }

        /// <summary>
        /// Gets the stream used to write to the body.
        /// </summary>
        Stream Body { get; }

        /// <summary>
        /// The HTTP status code.
        /// </summary>
        HttpStatusCode StatusCode { get; set; }

        /// <summary>
        /// Appends the value as a separate header line
        /// </summary>
        void AppendHeader(string name, string value);

        /// <summary>
        /// Redirects the client to the given URL and ends the incoming request asynchronously
        /// </summary>
        void Redirect(string url, bool permanent = false);
    }
}
