namespace Codabix;

[Flags]
public enum CodabixFindNodeOptions
{
    None = 0,
    FollowVirtualLinks = 1,
    IncludeVirtualNodes = 2,
    Recursive = 4,
    IgnoreCase = 8,
    ThrowIfNotFound = 16,
    Relative = 32,
    DoNotCreateChildEntries = 64,
    DoNotExtendChildEntries = 128,
    FindAllRecorded = 256,
    FindAllExisting = 512,
    NoException = 1024,

    // Names under which callers use the same options.
    Default = None,
    NotRecursive = None,
    WithoutCreation = None,
    Deep = Recursive,
    ThrowOnNotFound = ThrowIfNotFound,
    ResolveLinks = FollowVirtualLinks,
    ReturnNullIfNotFound = NoException,
}
