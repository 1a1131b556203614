extern alias Rfc1006;

using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Channels;

namespace Codabix.Tests.Rfc1006;

using TcpConnector = Rfc1006::TcpConnector;
using TcpServer = Rfc1006::TcpServer;
using AsyncMessageWriter = Rfc1006::AsyncMessageWriter;

/// <summary>
/// The plugin's RFC-1006 connection classes as its channels use them: a server and a client on 127.0.0.1.
/// </summary>
public class Rfc1006ConnectionTests
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    /// <summary>What a channel's connection reports: "connected", "closed" and each message received.</summary>
    private sealed class Events
    {
        public readonly Channel<string> Items = Channel.CreateUnbounded<string>();

        public void Start(AsyncMessageWriter writer) => writer.Start(
            _ => this.Items.Writer.WriteAsync("connected"),
            (data, _) => this.Items.Writer.WriteAsync("data:" + Encoding.UTF8.GetString(data.Span)),
            (_, _) => this.Items.Writer.WriteAsync("closed"));

        public async Task<string> NextAsync() => await this.Items.Reader.ReadAsync().AsTask().WaitAsync(Timeout);
    }

    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    private static Task<Exception?> SendAsync(AsyncMessageWriter writer, string text)
    {
        var sent = new TaskCompletionSource<Exception?>();
        writer.Send(Encoding.UTF8.GetBytes(text), error => { sent.SetResult(error); return default; });
        return sent.Task.WaitAsync(Timeout);
    }

    [Fact]
    public async Task ClientAndServer_ExchangeText_ThenTheClientSeesTheServerStop()
    {
        var port = FreePort();
        var server = new TcpServer(5000, new byte[] { 1, 2 }, new byte[] { 1, 0 }) { EndPoint = new IPEndPoint(IPAddress.Loopback, port) };
        var client = TcpConnector.Create(new IPEndPoint(IPAddress.Loopback, port), new byte[] { 1, 0 }, new byte[] { 1, 2 });
        var serverEvents = new Events();
        var clientEvents = new Events();
        serverEvents.Start(server);
        clientEvents.Start(client);
        try
        {
            Assert.Equal("connected", await clientEvents.NextAsync());
            Assert.Equal("connected", await serverEvents.NextAsync());

            Assert.Null(await SendAsync(client, "hello"));
            Assert.Equal("data:hello", await serverEvents.NextAsync());
            // longer than a TPDU (8192): sent in parts, received as one message
            var longText = new string('x', 20000) + "end";
            Assert.Null(await SendAsync(server, longText));
            Assert.Equal("data:" + longText, await clientEvents.NextAsync());

            await server.StopAsync();
            Assert.Equal("closed", await clientEvents.NextAsync());
            Assert.NotNull(await SendAsync(client, "nobody listens"));
        }
        finally
        {
            await client.StopAsync();
            await server.StopAsync();
        }
    }

    [Fact]
    public async Task Server_DropsAClientWhoseTsapDoesNotMatch()
    {
        var port = FreePort();
        var server = new TcpServer(5000, new byte[] { 1, 2 }, null) { EndPoint = new IPEndPoint(IPAddress.Loopback, port) };
        var client = TcpConnector.Create(new IPEndPoint(IPAddress.Loopback, port), new byte[] { 1, 0 }, new byte[] { 9, 9 });
        var serverEvents = new Events();
        var clientEvents = new Events();
        serverEvents.Start(server);
        clientEvents.Start(client);
        try
        {
            // the server drops the partner (it resets the connection after its confirm): the client's connection fails or
            // closes, and the server has no connection
            var first = await clientEvents.NextAsync();
            Assert.Equal("closed", first == "connected" ? await clientEvents.NextAsync() : first);
            Assert.False(serverEvents.Items.Reader.TryRead(out _));
        }
        finally
        {
            await client.StopAsync();
            await server.StopAsync();
        }
    }
}
