using System;
using System.Linq;
using System.Threading.Tasks;
using Codabix;
using Codabix.Engine.HttpHandler;
using Codabix.HttpHandler;
using Lorvirix;

/// <summary>
/// Dispatch of the routes and middlewares that plugins register (CodabixEngine.GetHttpRequestHandler):
/// <list type="bullet">
/// <item><c>/api/listener/&lt;name&gt;</c> and <c>/api/manager/&lt;name&gt;</c>: the first route of the type
/// <see cref="CodabixHttpRouteType.Listener"/> resp. <see cref="CodabixHttpRouteType.Manager"/> (then the
/// <see cref="CodabixHttpRouteType.BackendRequestHandlers"/> and <see cref="CodabixHttpRouteType.Script"/> routes)
/// whose <see cref="ICodabixHttpRoute.CanRoute"/> accepts the request; <c>RoutePath</c> is <c>&lt;name&gt;</c>.</item>
/// <item>every other path the engine does not serve itself: the middlewares in the order of registration, then the
/// first <see cref="CodabixHttpRouteType.Default"/> or <see cref="CodabixHttpRouteType.RawRequestHandlers"/> route
/// that accepts the request (<c>RoutePath</c> is the whole path), then the host's handler (static files).</item>
/// </list>
/// </summary>
internal sealed partial class HttpRouteRegistry
{
    private ICodabixHttpMiddleware[] middlewareSnapshot = Array.Empty<ICodabixHttpMiddleware>();

    /// <summary>
    /// The common prefix of the URLs under which the plugin routes are reached
    /// (<c>/api/listener/&lt;name&gt;</c>, <c>/api/manager/&lt;name&gt;</c>).
    /// </summary>
    public string HttpRoutePrefix => "/api/";

    /// <summary>
    /// Gets the registry the engine's HTTP handler dispatches to.
    /// </summary>
    public static HttpRouteRegistry GetInstance() => S_Default;

    /// <summary>
    /// Gets the registry as the <see cref="ICodabixRequestHandlerService"/> the engine exports to plugins
    /// (the same instance the HTTP handler dispatches to).
    /// </summary>
    public static HttpRouteRegistry Create() => S_Default;

    /// <summary>
    /// Creates the handler for the paths the engine does not serve itself: middlewares, raw routes, then <paramref name="next"/>.
    /// </summary>
    public CodabixHttpRequestHandler CreateRequestHandler(CodabixHttpRequestHandler next)
    {
        Guard.DenyNull(next);

        return c => this.InvokeAsync(c, this.GetMiddlewares(), 0, next);
    }

    /// <summary>
    /// Creates the handler for a backend route request, or returns <see langword="null"/> if no route of the type accepts it.
    /// </summary>
    public ICodabixEngineHttpHandler? CreateRouteHandler(ICodabixHttpRouteContext context, CodabixHttpRouteType type)
    {
        Guard.DenyNull(context);

        var route = this.FindRoute(context, type, CodabixHttpRouteType.BackendRequestHandlers, CodabixHttpRouteType.Script);
        return route == null ? null : new RouteDispatchHandler(route, context);
    }

    private ICodabixHttpMiddleware[] GetMiddlewares()
    {
        lock (this.syncRoot)
        {
            if (this.middlewaresChanged)
            {
                this.middlewareSnapshot = this.middlewars.ToArray();
                this.middlewaresChanged = false;
            }

            return this.middlewareSnapshot;
        }
    }

    private async ValueTask InvokeAsync(ICodabixHttpContext context, ICodabixHttpMiddleware[] middlewares, int index, CodabixHttpRequestHandler next)
    {
        if (index < middlewares.Length)
        {
            await middlewares[index].Handle(context, () => this.InvokeAsync(context, middlewares, index + 1, next).AsTask());
            return;
        }

        var routeContext = new RouteHttpContext(context, new RouteHttpRequest(context.Request, context.Request.Path), context.Response);
        var route = this.FindRoute(routeContext, CodabixHttpRouteType.Default, CodabixHttpRouteType.RawRequestHandlers);
        if (route != null)
        {
            await new RouteDispatchHandler(route, routeContext).HandleRequestAsync(new EngineHttpContext(context));
            return;
        }

        await next(context);
    }

    private ICodabixHttpRoute? FindRoute(ICodabixHttpRouteContext context, params CodabixHttpRouteType[] types)
    {
        ICodabixHttpRoute[] candidates;
        lock (this.syncRoot)
        {
            candidates = types.Distinct().SelectMany(t => this.routes[t]).ToArray();
        }

        foreach (var route in candidates)
        {
            if (route.CanRoute(context))
                return route;
        }

        return null;
    }
}
