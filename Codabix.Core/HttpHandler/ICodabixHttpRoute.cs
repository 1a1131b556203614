/*
 * Route contract in which CanRoute tests a context and RouteAsync handles it asynchronously.
 */
using System.Threading.Tasks;

namespace Codabix.HttpHandler
{
    public interface ICodabixHttpRoute
    {
        bool CanRoute(ICodabixHttpRouteContext context);

        Task RouteAsync(ICodabixHttpRouteContext context);
    }
}
