using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace Codabix.HttpHandler
{
    /// <summary>
    /// TRequest and TResponse are declared out (covariant), so a context typed with a derived
    /// request such as ICodabixHttpRouteRequest can be passed where a context of
    /// ICodabixHttpRequest is expected. This covariance only works for reference type arguments,
    /// never for structs.
    /// </summary>
    public interface ICodabixHttpContext<out TRequest, out TResponse>
        where TRequest : ICodabixHttpRequest
        where TResponse : ICodabixHttpResponse
    {
        /// <summary>
        /// Gets the inner context.
        /// </summary>
        object Inner { get; }

        /// <summary>
        /// Indicates whether the request is a WebSocket handshake request.
        /// </summary>
        bool IsWebSocketRequest { get; }

        /// <summary>
        /// Gets the http request instance.
        /// </summary>
        TRequest Request { get; }

        /// <summary>
        /// Gets the http response instance.
        /// </summary>
        TResponse Response { get; }

        /// <summary>
        /// Notifies when time has passed due to a request being been canceled server side.
        /// </summary>
        CancellationToken RequestAborted { get; }

        /// <summary>
        /// Aborts the request and follows up by terminating the transport layer connection immediately.
        /// </summary>
        void Abort();

        /// <summary>
        /// Completes a WebSocket handshake request and gets the upgraded connection as
        /// an instance of WebSocket.
        /// </summary>
        /// <returns>
        /// Returns the received WebSocket.
        /// </returns>
        Task<WebSocket> AcceptWebSocketAsync(string subProtocol = null);
    }
}
