/*
 * HTTP registration service exposing the route prefix and adding or removing middleware and
 * routes; route calls default to the Default route type.
 */
using Codabix.HttpHandler;
using System;

namespace Codabix
{
    public interface ICodabixRequestHandlerService : ICodabixService
    {
        String HttpRoutePrefix { get; }
        void RegisterHttpMiddlerware(ICodabixHttpMiddleware middleware);
        void UnregisterHttpMiddleware(ICodabixHttpMiddleware middleware);
        void RegisterHttpRoute(ICodabixHttpRoute route, CodabixHttpRouteType type = CodabixHttpRouteType.Default);
        void UnregisterHttpRoute(ICodabixHttpRoute route, CodabixHttpRouteType type = CodabixHttpRouteType.Default);
    }
}
