/*
 * HTTP route categories, numbered zero to five, with no alias members.
 */
namespace Codabix;

public enum CodabixHttpRouteType
{
    Default = 0,
    Script = 1,
    Manager = 2,
    Listener = 3,
    RawRequestHandlers = 4,
    BackendRequestHandlers = 5,
}
