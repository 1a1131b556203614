/*
 * Owns one file watcher built with the given period and routes its file change events to this
 * host's handler.
 */
using System;

using Codabix.IO;

internal sealed partial class FileWatcherHost : IScopedResource, IDisposable
{
    private bool _disposed;
    private readonly CodabixFileWatcher _csvFileWatcher;

    public FileWatcherHost(int period)
    {
        _csvFileWatcher = new CodabixFileWatcher(period);
        _csvFileWatcher.FileChanged += CsvSyncClient_FileChanged;
    }

    public void Dispose()
    {
        // Public disposal runs the disposing path and then suppresses finalization.
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
