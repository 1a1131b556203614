/*
 * Abstract base that implements ICodabixHttpRoute but leaves both members abstract, so every
 * subclass must supply CanRoute and RouteAsync.
 */
using System.Threading.Tasks;

namespace Codabix.HttpHandler
{
    public abstract class CodabixHttpRoute : ICodabixHttpRoute
    {
        /// <inheritdoc />
        public abstract bool CanRoute(ICodabixHttpRouteContext context);

        /// <inheritdoc />
        public abstract Task RouteAsync(ICodabixHttpRouteContext context);
    }
}
