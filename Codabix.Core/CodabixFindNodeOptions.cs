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
    // The entity registry's lookup of an entity's node below its owner's node (a member's node is its owner's child):
    // no search of the descendants by name (Recursive), which bound a member to a same-named node deeper down.
    Deep = 2048,

    // Names under which callers use the same options.
    Default = None,
    NotRecursive = None,
    WithoutCreation = None,
    ThrowOnNotFound = ThrowIfNotFound,
    ResolveLinks = FollowVirtualLinks,
    ReturnNullIfNotFound = NoException,
}
