/*
 * Base for routes that are picked by a regex match on the request's route path, leaving subclasses
 * to handle the request.
 */
using System.Text.RegularExpressions;

namespace Codabix.HttpHandler;

public abstract class CodabixHttpRegexRoute : CodabixHttpRoute
{
    private readonly Regex _regex;

    protected CodabixHttpRegexRoute(Regex regex)
    {
        Lorvirix.Guard.DenyNull(regex, aa.mo(111062336), false);
        _regex = regex;
    }

    public override bool CanRoute(ICodabixHttpRouteContext context)
    {
        // IsMatch finds a match anywhere in the path unless the pattern is anchored. For example,
        // "api" matches "/v1/api/x".
        return _regex.IsMatch(context.Request.RoutePath);
    }
}
