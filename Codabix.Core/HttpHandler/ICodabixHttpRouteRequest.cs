/*
 * HTTP request that adds a RoutePath string to the base request members.
 */
namespace Codabix.HttpHandler
{
    public interface ICodabixHttpRouteRequest : ICodabixHttpRequest
    {
        string RoutePath { get; }
    }
}
