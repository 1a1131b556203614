using System;
using System.Diagnostics;
using Renci.SshNet;
using Codabix.Configuration;

/// <summary>
/// Implements a generic client that is based upon least common file commands
/// </summary>
internal abstract partial class LazySshClient<T> : IScopedResource, IDisposable where T : BaseClient
{
    /// <summary>
    /// Gets a value that specifies whether the resource is activated or not.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool Activated;

    /// <summary>
    /// Gets a value that specifies whether the resource is disposed or not.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool Disposed;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private T Client = null;

    /// <summary>
    /// Creates a new client instance.
    /// </summary>
    protected abstract T CreateClient(TimeSpan timeout);

    /// <summary>
    /// Gets the default connection timeout.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(1);

    public void Dispose()
    {
        Dispose(true);

        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Activates this instance.
    /// </summary>
    public void Activate()
    {
        if (!Activated)
        {
            Activated = true;
        }
    }

    /// <summary>
    /// Gets the client.
    /// </summary>
    public T GetClient()
    {
        if (!Activated)
        {
            throw new InvalidOperationException();
        }

        if (Disposed)
        {
            throw new ObjectDisposedException(nameof(LazySshClient<T>));
        }

        if (Client?.IsConnected == false)
        {
            Reset();
        }

        if (Client != null)
        {
            return Client;
        }

        CodabixProjectSettings.Instance.AccessSecurity.DenyIfOutboundConnectionsNotAllowed();

        var client = CreateClient(DefaultTimeout);

        client.Connect();

        Client = client;

        return client;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!Disposed)
        {
            Disposed = true;

            if (disposing)
            {
                Reset();
            }
        }
    }
}
