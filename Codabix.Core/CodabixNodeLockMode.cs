namespace Codabix;

public enum CodabixNodeLockMode
{
    Read = 0,
    ReadWrite = 1,

    // Names under which callers ask for the same two modes.
    Default = Read,
    Shared = Read,
    Write = ReadWrite,
    WriteLock = ReadWrite,
    Exclusive = ReadWrite,
    Update = ReadWrite,
    WriteConfiguration = ReadWrite,
}
