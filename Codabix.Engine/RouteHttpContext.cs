using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using Codabix.HttpHandler;

/// <summary>
/// The context handed to a plugin's <see cref="ICodabixHttpRoute"/>: the request of the inner context with the
/// path below the route (<see cref="ICodabixHttpRouteRequest.RoutePath"/>); everything else is the inner context's.
/// </summary>
internal sealed class RouteHttpContext : ICodabixHttpRouteContext
{
    private readonly ICodabixHttpContext<ICodabixHttpRequest, ICodabixHttpResponse> inner;
    private readonly ICodabixHttpRouteRequest request;
    private readonly ICodabixHttpResponse response;

    public RouteHttpContext(ICodabixHttpContext<ICodabixHttpRequest, ICodabixHttpResponse> inner, ICodabixHttpRouteRequest request, ICodabixHttpResponse response)
    {
        Lorvirix.Guard.DenyNull(inner, nameof(inner), false);
        Lorvirix.Guard.DenyNull(request, nameof(request), false);
        Lorvirix.Guard.DenyNull(response, nameof(response), false);

        this.inner = inner;
        this.request = request;
        this.response = response;
    }

    public object Inner => this.inner.Inner;

    public bool IsWebSocketRequest => this.inner.IsWebSocketRequest;

    public ICodabixHttpRouteRequest Request => this.request;

    public ICodabixHttpResponse Response => this.response;

    public CancellationToken RequestAborted => this.inner.RequestAborted;

    public void Abort() => this.inner.Abort();

    public Task<WebSocket> AcceptWebSocketAsync(string subProtocol = null) => this.inner.AcceptWebSocketAsync(subProtocol);
}
