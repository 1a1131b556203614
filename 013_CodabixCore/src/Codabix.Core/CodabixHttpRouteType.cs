namespace Codabix;

public enum CodabixHttpRouteType
{
    Default = 0,
    Script = 1,
}
