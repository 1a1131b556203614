#nullable enable
using System;
using System.IO;
using Lorvirix;

internal sealed class FileSystemEntry : DeviceConfig
{
    private readonly EmptyBase _owner;
    private readonly Uri _uri;
    private readonly FileSystemInfo _info;

    public FileSystemEntry(EmptyBase owner, Uri uri, FileSystemInfo info)
    {
        Guard.DenyNull(owner, nameof(owner), allowEmpty: false);
        Guard.DenyNull(uri, nameof(uri), allowEmpty: false);
        Guard.DenyNull(info, nameof(info), allowEmpty: false);

        _owner = owner;
        _uri = uri;
        _info = info;
    }
}
