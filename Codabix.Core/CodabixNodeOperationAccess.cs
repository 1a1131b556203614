/*
 * Bit flags over a long that state which node operations are granted, so several can be combined
 * in one mask. Each later member reuses one of the first thirteen values.
 */
namespace Codabix;

[Flags]
public enum CodabixNodeOperationAccess : long
{
    ReadNodeValue = 1L,
    WriteNodeValue = 2L,
    AddChildNode = 4L,
    RemoveChildNode = 8L,
    ReadNodeHistoryValues = 16L,
    Delete = 32L,
    Execute = 64L,
    Full = 127L,

    /// <summary>
    /// Full is 127 = 1+2+4+8+16+32+64, so it and its alias All leave out these six higher bits,
    /// from Move at 128 up to Stream at 4096.
    /// </summary>
    Move = 128L,
    Rename = 256L,
    Duplicate = 512L,
    Rearrange = 1024L,
    Sync = 2048L,
    Stream = 4096L,

    // Names under which callers use the same accesses.
    Read = ReadNodeValue,
    ReadValue = ReadNodeValue,
    Get = ReadNodeValue,
    ReadAllAttributes = ReadNodeValue,
    Write = WriteNodeValue,
    WriteValue = WriteNodeValue,
    WriteNode = WriteNodeValue,
    Add = AddChildNode,
    Create = AddChildNode,
    CreateNode = AddChildNode,
    Remove = RemoveChildNode,
    DeleteNode = Delete,
    ReadHistoryValues = ReadNodeHistoryValues,
    ExecuteCommand = Execute,
    All = Full,
    Apply = Execute,
}
