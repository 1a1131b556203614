namespace Codabix;

public enum CodabixNodeLockAccessLevel
{
    System = 2,
    Plugin = 1,
    User = 0,

    // Names under which callers use the same levels.
    Normal = User,
    Read = User,
    Reading = User,
    Subscriptions = User,
    ReadWrite = Plugin,
    Write = Plugin,
    Upgradable = Plugin,
    Transaction = Plugin,
    Full = System,
}
