using System;
using System.IO;
using System.Threading;
using Codabix.Threading;
using Renci.SshNet.Common;

/// <summary>
/// The file on an SSH server over SCP, which only copies whole files: appending uploads the old content with the new
/// lines, a move copies the file and empties the source, and a change is seen by downloading the file every interval.
/// </summary>
internal sealed partial class ScpStorage
{
    private byte[]? lastContent;

    private volatile bool stopRequested;

    public override bool Exists(string? path = null)
    {
        try
        {
            connection.GetClient().Download(path ?? GetName(), new CountingStream());
            return true;
        }
        catch (ScpException)
        {
            return false;
        }
    }

    public override long GetSize()
    {
        var counter = new CountingStream();
        connection.GetClient().Download(GetName(), counter);
        return counter.Length;
    }

    public override void SetLocation(string? location = null)
    {
        if (location != null)
        {
            SetName(location);
        }
    }

    public override void CopyTo(string source, string? target = null)
    {
        if (target == null)
        {
            throw new NotSupportedException("SCP cannot delete the file " + source);
        }

        var client = connection.GetClient();
        using var content = new MemoryStream();
        client.Download(source, content);
        content.Position = 0;
        client.Upload(content, target);
        client.Upload(new MemoryStream(), source);
    }

    public override byte[] ReadBytes()
    {
        using var content = new MemoryStream();
        connection.GetClient().Download(GetName(), content);
        return content.ToArray();
    }

    public override void WriteBytes(byte[] data, bool append = false, byte[]? prefix = null)
    {
        lock (syncRoot)
        {
            byte[] old = append && Exists() ? ReadBytes() : Array.Empty<byte>();
            using var content = new MemoryStream();
            content.Write(old);
            if (prefix != null && old.Length == 0)
            {
                content.Write(prefix);
            }

            content.Write(data);
            content.Position = 0;
            connection.GetClient().Upload(content, GetName());
        }
    }

    public override void SetEnabled(bool enabled = false)
    {
        if (enabled && thread == null)
        {
            stopRequested = false;
            var s = signal = new SemaphoreSlim(0);
            thread = CodabixTaskFactory.CreateThread(() => Run(s));
            thread.Start();
        }
        else if (!enabled && thread != null)
        {
            stopRequested = true;
            signal!.Release();
            thread.Join();
            thread = null;
            signal = null;
        }
    }

    public override void Refresh() => signal?.Release();

    private void Run(SemaphoreSlim s)
    {
        while (!stopRequested)
        {
            try
            {
                byte[]? content = Exists() ? ReadBytes() : null;
                if (content != null && (lastContent == null || !content.AsSpan().SequenceEqual(lastContent)))
                {
                    RaiseValueChanged(new FileContentEventArgs(GetName(), content));
                }

                lastContent = content;
            }
            catch (Exception ex) when (ex is SshException or IOException or System.Net.Sockets.SocketException)
            {
                connection.Reset();
                Codabix.CodabixRuntimeLog.LogError("CSV Exchange: SCP file \"" + GetName() + "\": " + ex.Message);
            }

            s.Wait(interval);
        }
    }
}
