/*
 * Adapts an HTTP route and its fixed route context to the engine's HTTP handler interface. OPTIONS
 * requests return at once without routing. Every other method passes the stored route context, not
 * the request context, to the route.
 */
using Codabix.Engine.HttpHandler;
using Codabix.HttpHandler;

internal sealed class RouteDispatchHandler(ICodabixHttpRoute handler, ICodabixHttpRouteContext handlerContext) : ICodabixEngineHttpHandler {
    private readonly ICodabixHttpRoute _handler = handler;
    private readonly ICodabixHttpRouteContext _handlerContext = handlerContext;

    public async ValueTask HandleRequestAsync(ICodabixEngineHttpContext context) {
        if (string.Equals(context.Request.HttpMethod, HttpMethods.HttpMethodOptions, StringComparison.OrdinalIgnoreCase))
            return;

        await this._handler.RouteAsync(this._handlerContext);
    }
}
