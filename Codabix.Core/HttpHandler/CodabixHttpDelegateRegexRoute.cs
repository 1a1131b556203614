/*
 * Sends any request whose route path matches the base class regex to an async delegate supplied by
 * the caller, so a route needs no subclass of its own.
 */
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Codabix.HttpHandler;

public class CodabixHttpDelegateRegexRoute : CodabixHttpRegexRoute
{
    private readonly CodabixHttpRouteAsyncDelegate _routeAsyncDelegate;

    public CodabixHttpDelegateRegexRoute(Regex regex, CodabixHttpRouteAsyncDelegate routeAsyncDelegate)
        : base(regex)
    {
        Lorvirix.Guard.DenyNull(routeAsyncDelegate, aa.mo(111062377), false);
        _routeAsyncDelegate = routeAsyncDelegate;
    }

    public override Task RouteAsync(ICodabixHttpRouteContext context)
    {
        // The delegate's task is returned directly, so its completion and any fault reach the
        // caller unchanged.
        return _routeAsyncDelegate(context);
    }
}
