/*
 * Wraps one file system item as a device config entry, holding its owning object, its URI and its
 * FileSystemInfo, each checked for null at construction.
 */
#nullable enable
using System;
using System.IO;
using Lorvirix;

internal sealed partial class FileSystemEntry : DeviceConfig
{
    private readonly EmptyBase _owner;
    private readonly Uri _uri;
    private readonly FileSystemInfo _info;

    public FileSystemEntry(EmptyBase owner, Uri uri, FileSystemInfo info)
    {
        Guard.DenyNull(owner, nameof(owner));
        Guard.DenyNull(uri, nameof(uri));
        Guard.DenyNull(info, nameof(info));

        _owner = owner;
        _uri = uri;
        _info = info;
    }
}
