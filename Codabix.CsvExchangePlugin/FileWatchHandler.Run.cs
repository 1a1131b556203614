using System;
using System.IO;
using Codabix.IO;

/// <summary>
/// The local file: read and written in place, watched by the <see cref="FileWatcherHost"/> while enabled.
/// </summary>
internal sealed partial class FileWatchHandler
{
    private string FullPath(string? path = null) => Path.GetFullPath(path ?? GetName());

    public override bool Exists(string? path = null) => File.Exists(FullPath(path));

    public override long GetSize() => new FileInfo(FullPath()).Length;

    public override void SetLocation(string? location = null)
    {
        if (location != null)
        {
            SetName(location);
        }
    }

    /// <summary>
    /// Moves the file to the target (an existing target is replaced); without a target the file is deleted.
    /// </summary>
    public override void CopyTo(string source, string? target = null)
    {
        _ = CodabixPath.VerifyWriteAccess(FullPath(source));
        {
            if (target == null)
            {
                File.Delete(FullPath(source));
                return;
            }

            _ = CodabixPath.VerifyWriteAccess(FullPath(target));
            {
                Directory.CreateDirectory(Path.GetDirectoryName(FullPath(target))!);
                File.Move(FullPath(source), FullPath(target), true);
            }
        }
    }

    public override byte[] ReadBytes()
    {
        _ = CodabixPath.VerifyReadAccess(FullPath());
        {
            using var stream = new FileStream(FullPath(), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return buffer.ToArray();
        }
    }

    /// <summary>
    /// Writes the data (appended, or replacing the file); the prefix (the header) goes first into a new or empty file.
    /// </summary>
    public override void WriteBytes(byte[] data, bool append = false, byte[]? prefix = null)
    {
        _ = CodabixPath.VerifyWriteAccess(FullPath());
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FullPath())!);
            using var stream = new FileStream(FullPath(), append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
            if (prefix != null && stream.Length == 0)
            {
                stream.Write(prefix);
            }

            stream.Write(data);
        }
    }

    public override void SetEnabled(bool enabled = false)
    {
        if (_fileWatcher != null)
        {
            _watcherHost.RemoveFile(_fileWatcher);
            _fileWatcher = null;
        }

        if (enabled)
        {
            _fileWatcher = new CodabixFileWatcherFile(FullPath(), preloadFileWhenChecking: true, verifyPathAccess: true, raiseFileChangedOnInitialization: true) { Tag = this };
            _watcherHost.AddFile(_fileWatcher);
        }
    }

    public override void Refresh()
    {
    }

    internal void OnFileChanged(string fileName, byte[] content) => RaiseValueChanged(new FileContentEventArgs(fileName, content));
}
