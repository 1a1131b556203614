namespace Codabix;

public enum CodabixNodeLockAccessLevel
{
    System = 2,
    Plugin = 1,
    User = 0,
}
