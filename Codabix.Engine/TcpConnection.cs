/*
 * Wraps a TcpClient as a buffered writer whose stream can be replaced by optional middleware.
 * ConnectAsync must complete first, because the send and receive methods use the stream it
 * assigns. It connects the socket, runs the optional reset callback, opens a NetworkStream over
 * the socket and lets the middleware substitute another stream. ReceiveAsync rents a pooled array
 * for each read and returns the previous one first, so a returned PayloadBuffer is valid only
 * until the next receive or close. CloseAsync returns that array, flushes, disposes the stream and
 * then invokes the termination callback.
 */
#nullable disable warnings

using System.Buffers;
using System.Net.Sockets;
using Codabix.Common;

internal sealed partial class TcpConnection : AsyncBufferedWriter
{
    private readonly Func<CancellationToken, ValueTask>? onReset;
    private readonly Action? onTerm;

    private readonly Func<NetworkStream, CancellationToken, ValueTask<Stream>>? middleware;

    private readonly TcpClient tcpClient;
    private Stream? stream;

    /// <summary>An array to read from the socket.</summary>
    private byte[]? rented;

    public TcpConnection(TcpClient tcpClient, bool firstFlag, bool secondFlag, Func<CancellationToken, ValueTask>? onReset = null, Action? onTerm = null,
        Func<NetworkStream, CancellationToken, ValueTask<Stream>>? middleware = null)
        : base(firstFlag, secondFlag)
    {
        // A null client is rejected here, so the rest of the class can use tcpClient without
        // checks.
        this.tcpClient = tcpClient ?? throw new ArgumentNullException(nameof(tcpClient));
        this.onReset = onReset;
        this.onTerm = onTerm;
        this.middleware = middleware;
    }


    public async ValueTask SendAsync(Memory<byte> data, bool started, CancellationToken cancellationToken)
    {
        // A send flagged as already started is rejected before any byte is written.
        if (started)
            throw new ArgumentException("Invalid send request.");

        try
        {
            // The stream is set by ConnectAsync, so calling this earlier dereferences null.
            await this.stream!.WriteAsync(data, cancellationToken).ConfigureAwait(false);
            await this.stream.FlushAsync(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            // Yields once, then rethrows the caught exception with its original stack.
            await Task.Yield();
            throw;
        }
    }

    /// <summary>Read data from TcpClient</summary>
    /// <remarks>
    /// Waits until data is available on the stream and then reads
    /// at most the requested number of bytes into a pooled buffer.
    /// </remarks>
    /// <param name="requestedLength">The maximum number of bytes to read, or -1 to fill the whole buffer.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>A <see cref="PayloadBuffer"/> containing the data read, or <c>null</c> if nothing was read.</returns>
    public async Task<PayloadBuffer?> ReceiveAsync(int requestedLength, CancellationToken cancellationToken)
    {
        // Returning last call's array to the pool also invalidates the memory of the PayloadBuffer
        // it produced.
        if (rented != null)
        {
            ArrayPool<byte>.Shared.Return(rented);
            rented = null;
        }

        try
        {
            // A zero-length read waits until data arrives, so no pooled array is held while the
            // connection is idle.
            await this.stream!.ReadAsync(Memory<byte>.Empty, cancellationToken).ConfigureAwait(false);

            // For example, -1 gives Constants.ReceiveBufferSize, and a request of 100 gives 100
            // whenever the constant is larger.
            var receiveBufferSize = requestedLength == -1
                ? Constants.ReceiveBufferSize
                : Math.Min(Constants.ReceiveBufferSize, requestedLength);

            rented = ArrayPool<byte>.Shared.Rent(receiveBufferSize);

            // Rent may return a longer array. For -1 the whole rented length is read into;
            // otherwise the slice keeps the read to receiveBufferSize bytes.
            var count = await this.stream.ReadAsync(rented.AsMemory().Slice(0, requestedLength == -1 ? rented.Length : receiveBufferSize), cancellationToken)
                .ConfigureAwait(false);

            // A count of zero means the peer closed its side. The result is null, and the rented
            // array stays held until the next call or close.
            if (count > 0)
            {
                var memory = rented.AsMemory();
                return new PayloadBuffer(memory.Slice(0, count), ChunkFlags.None);
            }
            else
            {
                return null;
            }
        }
        catch (Exception ex)
        {
            await Task.Yield();
            throw;
        }
    }

    /// <summary>Closes the connection to the network stream.</summary>
    /// <param name="cancellationToken">Cancellation Token</param>
    public async ValueTask CloseAsync(CancellationToken cancellationToken)
    {
        if (rented != null)
        {
            ArrayPool<byte>.Shared.Return(rented);
            rented = null;
        }

        // Flushing happens before the stream is disposed below.
        await this.FlushAsync().ConfigureAwait(false);

        if (stream != null)
        {
            await stream.DisposeAsync().ConfigureAwait(false);
        }

        // The termination callback runs even when no stream was ever opened.
        onTerm?.Invoke();
    }

    public async ValueTask ConnectAsync(CancellationToken cancellationToken)
    {
        await this.ConnectSocketAsync(cancellationToken).ConfigureAwait(false);

        try
        {
            // The reset callback runs after the socket connects and before any stream exists.
            if (onReset != null)
            {
                await onReset.Invoke(cancellationToken).ConfigureAwait(false);
            }

            // Passing false means disposing this stream leaves the socket open.
            var networkStream = new NetworkStream(tcpClient.Client, false);
            stream = networkStream;

            if (middleware != null)
            {
                var customStream = await middleware(networkStream, cancellationToken).ConfigureAwait(false);
                // A null result from the middleware keeps the plain network stream.
                if (customStream != null)
                    stream = customStream;
            }
        }
        catch (Exception ex)
        {
            await Task.Yield();
            throw;
        }
    }
}
