using System.Collections.Specialized;
using System.IO;
using System.Net;

namespace Codabix.HttpHandler
{
    /// <summary>
    /// Path and QueryStringRaw are raw text, while QueryString is already parsed. Headers and
    /// QueryString are NameValueCollection, which can hold several values under one key: GetValues
    /// returns each of them, while the indexer joins them with commas.
    /// </summary>
    public interface ICodabixHttpRequest
    {
        /// <summary>
        /// The body stream.
        /// </summary>
        Stream Body { get; }

        /// <summary>
        /// Gets the Content-Type header: media type of the request body or null if the header is missing.
        /// </summary>
        string ContentType { get; }

        /// <summary>
        /// Headers collections as key/value pairs.
        /// </summary>
        NameValueCollection Headers { get; }

        /// <summary>
        /// GET/POST/PATCH/PUT etc.
        /// </summary>
        string HttpMethod { get; }

        /// <summary>
        /// Indicates whether this request happens over a secure (TLS) connection to the client.
        /// </summary>
        bool IsHttps { get; }

        /// <summary>
        /// The raw target path for the request.
        /// </summary>
        string Path { get; }

        /// <summary>
        /// The name/value collection of parsed query string parameters.
        /// </summary>
        NameValueCollection QueryString { get; }

        /// <summary>
        /// The raw query string to be used if you want to parse it yourself.
        /// </summary>
        string QueryStringRaw { get; }

        /// <summary>
        /// Gets the host name.
        /// </summary>
        string ServerHost { get; }

        /// <summary>
        /// Gets the server port.
        /// </summary>
        int ServerPort { get; }

        /// <summary>
        /// Gets the remote IP address.
        /// </summary>
        IPAddress RemoteAddress { get; }
    }
}
