/*
 * Event data that can carry a file name, its content as bytes, an open file stream, or any mix of
 * these; each defaults to null.
 */
using System;
using System.IO;

internal sealed partial class FileContentEventArgs : EventArgs
{
    private readonly string? _fileName;
    private readonly byte[]? _content;
    private readonly FileStream? _stream;

    public FileContentEventArgs(string? fileName = null, byte[]? content = null, FileStream? stream = null)
    {
        _fileName = fileName;
        _content = content;
        _stream = stream;
    }
}
