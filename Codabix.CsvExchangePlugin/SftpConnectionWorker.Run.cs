using System;
using System.IO;
using System.Threading;
using Codabix.Threading;
using Renci.SshNet.Common;

/// <summary>
/// The file on an SFTP server: while enabled, a thread checks it every interval (size and time of the last change)
/// and reports a change with the file's content.
/// </summary>
internal sealed partial class SftpConnectionWorker
{
    private (long Size, DateTime LastWriteTime)? lastState;

    private volatile bool stopRequested;

    public override bool Exists(string? path = null) => _connectionSettings.GetClient().Exists(path ?? GetName());

    public override long GetSize() => _connectionSettings.GetClient().GetAttributes(GetName()).Size;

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
        var client = _connectionSettings.GetClient();
        if (target != null)
        {
            if (client.Exists(target))
            {
                client.DeleteFile(target);
            }

            client.RenameFile(source, target);
        }
        else
        {
            client.DeleteFile(source);
        }
    }

    public override byte[] ReadBytes() => _connectionSettings.GetClient().ReadAllBytes(GetName());

    public override void WriteBytes(byte[] data, bool append = false, byte[]? prefix = null)
    {
        using var stream = _connectionSettings.GetClient().Open(GetName(), append ? FileMode.Append : FileMode.Create, FileAccess.Write);
        if (prefix != null && stream.Length == 0)
        {
            stream.Write(prefix);
        }

        stream.Write(data);
    }

    public override void SetEnabled(bool enabled = false)
    {
        if (enabled && _fileServerConnectionThread == null)
        {
            stopRequested = false;
            var sync = _fileServerConnectionSync = new SemaphoreSlim(0);
            _fileServerConnectionThread = CodabixTaskFactory.CreateThread(() => Run(sync));
            _fileServerConnectionThread.Start();
        }
        else if (!enabled && _fileServerConnectionThread != null)
        {
            stopRequested = true;
            _fileServerConnectionSync!.Release();
            _fileServerConnectionThread.Join();
            _fileServerConnectionThread = null;
            _fileServerConnectionSync = null;
        }
    }

    public override void Refresh() => _fileServerConnectionSync?.Release();

    private void Run(SemaphoreSlim sync)
    {
        while (!stopRequested)
        {
            try
            {
                var client = _connectionSettings.GetClient();
                if (client.Exists(GetName()))
                {
                    var attributes = client.GetAttributes(GetName());
                    var state = (attributes.Size, attributes.LastWriteTimeUtc);
                    if (lastState != state)
                    {
                        lastState = state;
                        RaiseValueChanged(new FileContentEventArgs(GetName(), client.ReadAllBytes(GetName())));
                    }
                }
                else
                {
                    lastState = null;
                }
            }
            catch (Exception ex) when (ex is SshException or IOException or System.Net.Sockets.SocketException)
            {
                _connectionSettings.Reset();
                Codabix.CodabixRuntimeLog.LogError("CSV Exchange: SFTP file \"" + GetName() + "\": " + ex.Message);
            }

            sync.Wait(_fileServerWaitTimeout);
        }
    }
}
