namespace Codabix;

public enum CodabixHttpBindingType
{
    Normal = 0,
    Loopback = 1,
}
