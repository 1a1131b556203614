using System;

/// <summary>
/// The kind of a received chunk (<see cref="PayloadBuffer"/>): a stream chunk (None), part of a text or a binary
/// message, and whether it ends the message.
/// </summary>
[Flags]
internal enum ChunkFlags
{
    None = 0,
    Text = 1,
    Binary = 2,
    EndOfMessage = 4,
}
