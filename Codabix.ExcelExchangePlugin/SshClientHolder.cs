/*
 * Keeps one SSH.NET client per holder, created lazily by the subclass's CreateClient. Initialize
 * must be called before GetClient, or GetClient throws InvalidOperationException. GetClient reuses
 * the cached client while it is connected, and otherwise invalidates it and connects a new one.
 * Dispose invalidates the client, and any later GetClient throws ObjectDisposedException.
 */
using System;
using Renci.SshNet;
using Renci.SshNet.Common;

abstract partial class SshClientHolder<T> : IInitializable, IDisposable where T : BaseClient
{
    /// <summary>
    /// Passed to CreateClient as the keep-alive interval.
    /// </summary>
    private static readonly TimeSpan PermanentConnectionTimeout = TimeSpan.FromMinutes( 1 );

    private bool isPermanentConnection;
    private bool isDisposed;
    private T client;

    public void Dispose()
    {
        Dispose( true );
        GC.SuppressFinalize( this );
    }

    public void Initialize()
    {
        if( !isPermanentConnection )
        {
            isPermanentConnection = true;
        }
    }

    public T GetClient()
    {
        if( !isPermanentConnection )
        {
            throw new InvalidOperationException();
        }

        if( isDisposed )
        {
            throw new ObjectDisposedException( GetType().FullName );
        }

        // This is true only for a cached client that reports it is disconnected; a null client
        // falls through.
        if( client?.IsConnected == false )
        {
            InvalidateClient();
        }

        if( client != null )
        {
            return client;
        }

        var newClient = CreateClient( PermanentConnectionTimeout );

        // Connect runs before the client is cached, so if it throws, no unconnected client is
        // kept.
        newClient.Connect();
        client = newClient;

        return newClient;
    }

    protected abstract T CreateClient( TimeSpan keepAliveInterval );

    /// <summary>
    /// A second call does nothing, and a call with isDisposing false leaves the client alone.
    /// </summary>
    protected virtual void Dispose( bool isDisposing )
    {
        if( !isDisposed )
        {
            isDisposed = true;

            if( isDisposing )
            {
                InvalidateClient();
            }
        }
    }
}
