namespace Codabix.HttpHandler
{
    /// <summary>
    /// The context of an HTTP request as the engine hands it to handlers and middlewares.
    /// </summary>
    public interface ICodabixHttpContext : ICodabixHttpContext<ICodabixHttpRequest, ICodabixHttpResponse>
    {
    }

    /// <summary>
    /// The context of an HTTP request that was routed to a <see cref="ICodabixHttpRoute"/>; <c>Request.RoutePath</c> is the path below the route.
    /// </summary>
    public interface ICodabixHttpRouteContext : ICodabixHttpContext<ICodabixHttpRouteRequest, ICodabixHttpResponse>
    {
    }
}
