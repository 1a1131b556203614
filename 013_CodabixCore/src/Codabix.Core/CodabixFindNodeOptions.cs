namespace Codabix;

[Flags]
public enum CodabixFindNodeOptions
{
    None = 0,
    FollowVirtualLinks = 1,
    IncludeVirtualNodes = 2,
}
