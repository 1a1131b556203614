/*
 * Accepts RFC 1006 connections for a server-mode channel. Each accepted client gets its own
 * ProcessAccepted task, and all of these tasks share one SharedState. Only the first client to
 * finish the handshake and pass the TSAP filters is kept. That client then cancels the other
 * pending handshakes.
 */
#pragma warning disable 1591

#nullable disable

using System;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Lorvirix;

internal sealed partial class TcpServer : AsyncMessageWriter
{
    private readonly int readTimeout;
    private readonly ReadOnlyMemory<byte>? localTSAPFilter;
    private readonly ReadOnlyMemory<byte>? remoteTSAPFilter;
    /// <summary>
    /// Volatile because the accept tasks read it on other threads.
    /// </summary>
    private volatile ConnectionSettings connectionSettings;
    private bool isLinked;
    private TcpClient acceptedClient;
    private StreamTransformAsync streamTransform;

    public TcpServer(int readTimeout, ReadOnlyMemory<byte>? lTSAPFilter = null, ReadOnlyMemory<byte>? rTSAPFilter = null)
    {
        // Called only for its checks, so invalid filters fail here; all of its outputs are
        // discarded.
        RecordStream.CheckHandshakeParameters(8192, 8192, lTSAPFilter, rTSAPFilter, 1, out _, out _, out _);
        this.readTimeout = readTimeout;
        localTSAPFilter = lTSAPFilter;
        remoteTSAPFilter = rTSAPFilter;
        SetWriteTimeout(-1);
    }

    /// <summary>
    /// SyncRoot guards the active transport, the handshake, the client and ActiveCount across the
    /// concurrent accept tasks.
    /// </summary>
    private sealed class SharedState
    {
        public TcpServer Owner;
        public object SyncRoot;
        public RecordStream ActiveTransport;
        public ChannelOptions HandshakeInfo;
        public TcpClient ActiveClient;
        public long ActiveCount;
        public SemaphoreSlim Throttle;
        public CancellationTokenSource Cancellation;
    }

    private static async Task ProcessAccepted(TcpClient tcpClient, SharedState state)
    {
        RecordStream framedStream = null;
        Stream stream = null;

        try
        {
            try
            {
                var socket = tcpClient.Client;
                SocketConfigurator.Configure(socket, state.Owner.connectionSettings);

                // The false means disposing the stream leaves the socket open, so the cleanup
                // closes the socket itself.
                stream = new NetworkStream(tcpClient.Client, false);

                var processStreamAsync = state.Owner.GetStreamTransform();
                if (null != processStreamAsync)
                {
                    var processedStream = await processStreamAsync.Invoke(stream, state.Cancellation.Token).ConfigureAwait(false);
                    if (null != processedStream)
                        stream = processedStream;
                }

                framedStream = new RecordStream(stream, 8192, false);

                var request = await framedStream.AcceptAsync(state.Cancellation.Token).ConfigureAwait(false);

                // A filter that is set rejects a request with no matching TSAP, comparing the
                // bytes in constant time.
                if (null != state.Owner.localTSAPFilter && (request.GetCalledTsap() is not {} localTSAP || !CryptographicOperations.FixedTimeEquals(localTSAP.Span, state.Owner.localTSAPFilter.Value.Span)))
                    throw new InvalidDataException("");

                if (null != state.Owner.remoteTSAPFilter && (request.GetCallingTsap() is not {} remoteTSAP || !CryptographicOperations.FixedTimeEquals(remoteTSAP.Span, state.Owner.remoteTSAPFilter.Value.Span)))
                    throw new InvalidDataException("");

                lock (state.SyncRoot)
                {
                    // A second client that passes the filters after a winner exists is rejected
                    // and cleaned up.
                    if (null != state.ActiveTransport)
                        throw new InvalidOperationException();

                    state.ActiveTransport = framedStream;
                    state.HandshakeInfo = request;
                    state.ActiveClient = tcpClient;
                }

                // Cancels the shared token so the other handshakes still pending abort.
                state.Cancellation.Cancel();
            }
            catch (Exception error) when (ExceptionExtensions.CanCatch(error))
            {
                // The inner catch does not rethrow, so failed handshakes are dropped here without
                // logging.
                if (null != framedStream)
                    await framedStream.DisposeAsync().ConfigureAwait(false);
                else if (null != stream)
                    await stream.DisposeAsync().ConfigureAwait(false);

                // A zero timeout closes the socket at once and discards unsent data.
                tcpClient.Client.Close(0);
                tcpClient.Dispose();
            }
        }
        catch (Exception error) when (ExceptionExtensions.CanCatch(error))
        {
            // Only failures thrown by the cleanup above reach this point.
            AsyncMessageWriter.LogWarning(error);
        }
        finally
        {
            lock (state.SyncRoot)
            {
                // The last task to finish releases the throttle once.
                if (0 == --state.ActiveCount && state.Throttle is {} throttle)
                    throttle.Release();
            }
        }
    }
}
