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
    private readonly ReadOnlyMemory<byte>? sendMemory;
    private readonly ReadOnlyMemory<byte>? receiveMemory;
    private volatile bool allowReconnect;
    private volatile int reconnectTimeout;
    private volatile ConnectionSettings? settings;
    private TcpClient? tcpClient;
    private bool connectAttempted;
    private bool connected;
    private StreamTransformAsync? streamTransform;

    private TcpConnector(EndPoint endPoint, ReadOnlyMemory<byte>? sendMemory = null, ReadOnlyMemory<byte>? receiveMemory = null)
    {
        Guard.DenyNull(endPoint, nameof(endPoint), false);
        FrameConnection.CheckHandshakeParameters(8 * 1024, sendMemory, receiveMemory, 1, out _, out _);

        this.endPoint = endPoint;
        this.sendMemory = sendMemory;
        this.receiveMemory = receiveMemory;

        allowReconnect = true;
        reconnectTimeout = 1000;
    }

    protected override async ValueTask<FramedStream?> ConnectAsync(CancellationToken cancellation)
    {
        CloseClient();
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
            throw new InvalidOperationException();
        }

        Stream? stream = null;
        FrameConnection? connection = null;
        try
        {
            SocketConfigurator.Configure(client.Client, GetSettings());
            stream = new NetworkStream(client.Client, false);

            StreamTransformAsync? transform = GetStreamTransform();
            if (transform != null)
            {
                Stream? transformedStream = await transform(stream, cancellation).ConfigureAwait(false);
                if (transformedStream != null)
                    stream = transformedStream;
            }

            connection = new FrameConnection(stream, 8 * 1024, false);
            await connection.HandshakeAsync(sendMemory, receiveMemory, 1, cancellation).ConfigureAwait(false);
        }
        catch (Exception)
        {
            if (connection != null)
                await connection.DisposeAsync().ConfigureAwait(false);

            if (stream != null)
                await stream.DisposeAsync().ConfigureAwait(false);

            client.Client.Close(0);
            client.Dispose();
            throw;
        }

        tcpClient = client;
        connected = true;
        return connection;
    }
}

internal readonly partial struct ChannelOptions
{
    private readonly int bufferSize;
    private readonly int version;
    private readonly ReadOnlyMemory<byte>? sendMemory;
    private readonly ReadOnlyMemory<byte>? receiveMemory;

    public ChannelOptions(int bufferSize, int version, ReadOnlyMemory<byte>? sendMemory, ReadOnlyMemory<byte>? receiveMemory)
    {
        this.bufferSize = bufferSize;
        this.version = version;
        this.sendMemory = sendMemory;
        this.receiveMemory = receiveMemory;
    }
}

internal readonly partial struct ProxyOptions
{
    private readonly FrameKind kind;
    private readonly int size;
    private readonly bool enabled;

    public ProxyOptions(FrameKind kind, int size = 0, bool enabled = true)
    {
        if (kind != default && !(size == 0 && enabled))
            throw new ArgumentException(StringTable.Get(1046596874));

        this.kind = kind;
        this.size = size;
        this.enabled = enabled;
    }
}
