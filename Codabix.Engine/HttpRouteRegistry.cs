/*
 * Keeps HTTP routes grouped by route type and an ordered list of middlewares, and makes every
 * change under one private lock. Only the single static instance can be created, because the
 * constructor is private.
 */
using System.Collections.Generic;
using Codabix;
using Codabix.HttpHandler;
using Lorvirix;

internal sealed partial class HttpRouteRegistry : ICodabixRequestHandlerService
{
    private static readonly HttpRouteRegistry S_Default = new HttpRouteRegistry();
    private readonly object syncRoot;
    /// <summary>
    /// Filled once in the constructor with an empty list for each of six route types and never
    /// given new keys. A lookup by any other type throws KeyNotFoundException.
    /// </summary>
    private readonly IReadOnlyDictionary<CodabixHttpRouteType, List<ICodabixHttpRoute>> routes;
    private readonly List<ICodabixHttpMiddleware> middlewars;
    /// <summary>
    /// Set to true on every middleware add or remove, even when Remove finds no match.
    /// </summary>
    private bool middlewaresChanged;

    /// <summary>
    /// Creates a new request handler service.
    /// </summary>
    private HttpRouteRegistry()
    {
        this.syncRoot = new object();
        this.routes = new Dictionary<CodabixHttpRouteType, List<ICodabixHttpRoute>>() { { CodabixHttpRouteType.RawRequestHandlers, new List<ICodabixHttpRoute>() }, { CodabixHttpRouteType.BackendRequestHandlers, new List<ICodabixHttpRoute>() }, { CodabixHttpRouteType.Default, new List<ICodabixHttpRoute>() }, { CodabixHttpRouteType.Script, new List<ICodabixHttpRoute>() }, { CodabixHttpRouteType.Manager, new List<ICodabixHttpRoute>() }, { CodabixHttpRouteType.Listener, new List<ICodabixHttpRoute>() } };
        this.middlewars = new List<ICodabixHttpMiddleware>();
    }

    public void RegisterHttpRoute(ICodabixHttpRoute route, CodabixHttpRouteType type = CodabixHttpRouteType.RawRequestHandlers)
    {
        Guard.DenyNull(route);

        lock (this.syncRoot)
        {
            // The same route can be added twice under one type, because no duplicate check is
            // made.
            this.routes[type].Add(route);
        }
    }

    public void RegisterHttpMiddlerware(ICodabixHttpMiddleware middleware)
    {
        Guard.DenyNull(middleware);

        lock (this.syncRoot)
        {
            this.middlewars.Add(middleware);
            this.middlewaresChanged = true;
        }
    }

    public void UnregisterHttpMiddleware(ICodabixHttpMiddleware middleware)
    {
        Guard.DenyNull(middleware);

        lock (this.syncRoot)
        {
            // List.Remove drops only the first equal entry, so a middleware registered twice stays
            // registered once.
            this.middlewars.Remove(middleware);
            this.middlewaresChanged = true;
        }
    }

    public void UnregisterHttpRoute(ICodabixHttpRoute route, CodabixHttpRouteType type = CodabixHttpRouteType.RawRequestHandlers)
    {
        Guard.DenyNull(route);

        lock (this.syncRoot)
        {
            this.routes[type].Remove(route);
        }
    }
}
