/*
 * Keeps the current socket connection behind a lock and forwards outgoing data to it, throwing
 * InvalidOperationException when no connection is set.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

internal sealed partial class ChannelLifetime : IDisposable
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly object _lock;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private SocketConnection? _connection;

    public ChannelLifetime()
    {
        _lock = new object();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    public async Task SendAsync(Memory<byte> data, CancellationToken cancellationToken)
    {
        SocketConnection? connection;

        // The lock covers only reading the field, and the write runs outside it, so replacing the
        // connection never waits on a send that is in progress.
        lock (_lock)
        {
            connection = _connection;
        }

        if (connection == null)
        {
            throw new InvalidOperationException("No valid connection found!");
        }

        await connection.WriteAsync(data, cancellationToken);
    }
}
