using System;
using Codabix.IO;

internal sealed partial class FileWatcherHost
{
    public void AddFile(CodabixFileWatcherFile file) => _csvFileWatcher.AddFile(file);

    public void RemoveFile(CodabixFileWatcherFile file) => _csvFileWatcher.RemoveFile(file);

    /// <summary>
    /// Starts watching the files.
    /// </summary>
    public void Activate() => _csvFileWatcher.Start();

    private void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            _disposed = true;
            if (disposing)
            {
                _csvFileWatcher.Stop();
            }
        }
    }

    private void CsvSyncClient_FileChanged(CodabixFileWatcher sender, CodabixFileWatcherEventArgs e)
    {
        if (e.ChangeType == CodabixFileWatcherChangeType.Changed)
        {
            ((FileWatchHandler)e.File.Tag!).OnFileChanged(e.FullFilePath, e.PreloadedFileContents.ToArray());
        }
    }
}
