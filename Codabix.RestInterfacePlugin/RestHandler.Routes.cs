using System.Linq;
using Microsoft.AspNetCore.Http;

namespace Codabix.RestInterfacePlugin
{
    internal partial class RestHandler
    {
        /// <summary>
        /// The routes below <see cref="BaseRoute"/> that the REST interface serves: its controllers (api/{ControllerName},
        /// see <see cref="ControllerFeatureProvider"/> and <see cref="ControllerRouteConvention"/>), the OpenAPI document and the docs.
        /// Everything else under <see cref="BaseRoute"/> (the engine's own /api, SignalR's /api/signalr, ...) is passed on.
        /// </summary>
        static readonly PathString[] OwnRoutes =
        {
            "/Nodes",
            "/Users",
            "/openapi.json",
            "/docs",
        };

        /// <summary>
        /// Indicates whether a request path belongs to the REST interface.
        /// </summary>
        static bool IsOwnRoute(PathString path) =>
            path.StartsWithSegments(BaseRoute, out var remaining) && OwnRoutes.Any(route => remaining.StartsWithSegments(route));
    }
}
