/*
 * Opens RFC1006 connections for an async message writer. ConnectAsync first calls CloseClient,
 * delays before any retry, and connects by IP address or host name. It then configures the socket,
 * optionally swaps the stream through a transform, and completes a handshake with the stored TSAPs
 * before returning the FrameConnection. The connectAttempted and connected flags persist across
 * calls, so later calls behave as reconnects. The two structs only store channel and proxy
 * parameters, and ProxyOptions validates its combination.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Lorvirix;
using Codabix.Rfc1006DevicePlugin;

/// <summary>
/// RFC1006 device.
/// </summary>
internal sealed partial class TcpConnector : AsyncMessageWriter
{
    private readonly EndPoint endPoint;
    private readonly ReadOnlyMemory<byte>? callingTsap;
    private readonly ReadOnlyMemory<byte>? calledTsap;
    private volatile bool allowReconnect;
    private volatile int reconnectTimeout;
    private volatile ConnectionSettings? settings;
    private TcpClient? tcpClient;
    private bool connectAttempted;
    private bool connected;
    private StreamTransformAsync? streamTransform;

    private TcpConnector(EndPoint endPoint, ReadOnlyMemory<byte>? callingTsap = null, ReadOnlyMemory<byte>? calledTsap = null)
    {
        Guard.DenyNull(endPoint, nameof(endPoint), false);
        // Checks, at construction, the handshake parameters ConnectAsync later uses: the same 8
        // KiB size, both TSAPs and 1. The out results are discarded.
        FrameConnection.CheckHandshakeParameters(8 * 1024, callingTsap, calledTsap, 1, out _, out _);

        this.endPoint = endPoint;
        this.callingTsap = callingTsap;
        this.calledTsap = calledTsap;

        allowReconnect = true;
        // Milliseconds, since it is passed to Task.Delay before every attempt after the first.
        reconnectTimeout = 1000;
    }

    protected override async ValueTask<FramedStream?> ConnectAsync(CancellationToken cancellation)
    {
        CloseClient();
        // The first call connects immediately. Later calls wait reconnectTimeout, except that once
        // a connection succeeded and allowReconnect is false, null is returned without connecting.
        if (connectAttempted)
        {
            if (connected && !allowReconnect)
                return null;

            await Task.Delay(reconnectTimeout, cancellation).ConfigureAwait(false);
        }

        connectAttempted = true;

        TcpClient client;
        if (endPoint is IPEndPoint ipEndPoint)
        {
            client = new TcpClient(ipEndPoint.AddressFamily);
            try
            {
                await client.ConnectAsync(ipEndPoint.Address, ipEndPoint.Port, cancellation).ConfigureAwait(false);
            }
            catch
            {
                // The failed client is disposed here because it is not yet stored in tcpClient.
                client.Dispose();
                throw;
            }
        }
        else if (endPoint is DnsEndPoint dnsEndPoint)
        {
            client = new TcpClient();
            try
            {
                await client.ConnectAsync(dnsEndPoint.Host, dnsEndPoint.Port, cancellation).ConfigureAwait(false);
            }
            catch
            {
                client.Dispose();
                throw;
            }
        }
        else
        {
            // Only IPEndPoint and DnsEndPoint targets are handled.
            throw new InvalidOperationException();
        }

        Stream? stream = null;
        FrameConnection? connection = null;
        try
        {
            SocketConfigurator.Configure(client.Client, GetSettings());
            // With ownsSocket false, disposing this stream leaves the socket open, so the catch
            // below closes client.Client itself.
            stream = new NetworkStream(client.Client, false);

            StreamTransformAsync? transform = GetStreamTransform();
            if (transform != null)
            {
                // A null result keeps the plain network stream.
                Stream? transformedStream = await transform(stream, cancellation).ConfigureAwait(false);
                if (transformedStream != null)
                    stream = transformedStream;
            }

            connection = new FrameConnection(stream, 8 * 1024, false);
            await connection.HandshakeAsync(callingTsap, calledTsap, 1, cancellation).ConfigureAwait(false);
        }
        catch (Exception)
        {
            // Disposes in reverse order of creation: the frame connection, then the stream, then
            // the socket and client.
            if (connection != null)
                await connection.DisposeAsync().ConfigureAwait(false);

            if (stream != null)
                await stream.DisposeAsync().ConfigureAwait(false);

            // A zero timeout closes the socket at once without waiting for unsent data.
            client.Client.Close(0);
            client.Dispose();
            throw;
        }

        // Stored only after the handshake succeeds, so a failed attempt leaves tcpClient and
        // connected unchanged.
        tcpClient = client;
        connected = true;
        return connection;
    }
}

internal readonly partial struct ChannelOptions
{
    private readonly int remoteReference;
    private readonly int tpduSize;
    private readonly ReadOnlyMemory<byte>? callingTsap;
    private readonly ReadOnlyMemory<byte>? calledTsap;

    public ChannelOptions(int remoteReference, int tpduSize, ReadOnlyMemory<byte>? callingTsap, ReadOnlyMemory<byte>? calledTsap)
    {
        this.remoteReference = remoteReference;
        this.tpduSize = tpduSize;
        this.callingTsap = callingTsap;
        this.calledTsap = calledTsap;
    }
}

internal readonly partial struct ProxyOptions
{
    private readonly FrameKind kind;
    private readonly int count;
    private readonly bool endOfMessage;

    public ProxyOptions(FrameKind kind, int count = 0, bool endOfMessage = true)
    {
        // A default kind accepts any count and flag. Any other kind requires count 0 and
        // endOfMessage true, so a non-default kind with count 3 throws.
        if (kind != default && !(count == 0 && endOfMessage))
            throw new ArgumentException(StringTable.Get(1046596874));

        this.kind = kind;
        this.count = count;
        this.endOfMessage = endOfMessage;
    }
}
