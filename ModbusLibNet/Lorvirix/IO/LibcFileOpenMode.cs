namespace Lorvirix.IO;

/// <summary>
/// Denotes libc file opening behavior.
/// </summary>
internal enum LibcFileOpenMode
{
    /// <summary>
    /// Open for reading only.
    /// </summary>
    ReadOnly,

    /// <summary>
    /// Open for writing only.
    /// </summary>
    WriteOnly,

    /// <summary>
    /// Open for reading and writing.
    /// </summary>
    ReadWrite,
}
