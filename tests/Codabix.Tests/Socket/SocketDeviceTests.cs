using System.Net;
using System.Net.Sockets;
using System.Text;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Tests.Engine;
using static Codabix.Tests.Engine.ProjectHost;

namespace Codabix.Tests.Socket;

/// <summary>
/// The Socket device plugin in the running program against a TcpListener on 127.0.0.1: a channel is added to the plugin's device
/// and saved (its entity records), its address, port and line ending written to their setting nodes as a user writes them.
/// </summary>
[Collection(EngineCollection.Name)]
public class SocketDeviceTests
{
    [Fact]
    public async Task Channel_WritesReceivedLinesIntoTheReceiveBuffer_AndSendsTextWrittenToTheTransmitBuffer()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host, ((IPEndPoint)listener.LocalEndpoint).Port);
        var receive = BufferNode(channel, "Receive");
        var transmit = BufferNode(channel, "Transmit");
        var lines = new List<string?>();
        var twoLines = new TaskCompletionSource();
        var threeLines = new TaskCompletionSource();
        receive.ValueChanged += (_, e) =>
        {
            lock (lines)
            {
                lines.Add(e.NewValue?.Value as string);
                if (lines.Count == 2) twoLines.TrySetResult();
                if (lines.Count == 3) threeLines.TrySetResult();
            }
        };
        var controller = StartLicensed(channel, "StandbyController");

        using var peer = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(10));
        var stream = peer.GetStream();

        // the received bytes are split by the line ending (CR+LF); a line that is not complete waits for the rest
        await stream.WriteAsync(Encoding.Latin1.GetBytes("one\r\ntwo\r\nthr"));
        await twoLines.Task.WaitAsync(TimeSpan.FromSeconds(10));
        await stream.WriteAsync(Encoding.Latin1.GetBytes("ee\r\n"));
        await threeLines.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(new[] { "one", "two", "three" }, lines);

        // a text written to the Transmit buffer is sent with its line ending (LF, the default)
        var written = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>();
        using (var nodeLock = host.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
            nodeLock.WriteNodeValuesWithCallback(new[] { new CodabixWriteNodeValueTuple(transmit, new CodabixNodeValue("Grüße")) }, statuses => written.TrySetResult(statuses));
        Assert.Equal("Good", (await written.Task.WaitAsync(TimeSpan.FromSeconds(10)))[0]?.ToString() ?? "Good");
        var sent = new byte[16];
        var length = await stream.ReadAsync(sent).AsTask().WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("Grüße\n", Encoding.Latin1.GetString(sent, 0, length));

        Invoke(controller, "Stop");
    }

    [Fact]
    public async Task Channel_WithoutAPeer_ShowsTheConnectErrorInItsStatus()
    {
        using var host = new ProjectHost();
        host.Start();
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var channel = AddChannel(host, port);

        // without a licence the channel's volume is 0: it does not connect
        await host.SwitchOnWithoutLicenceAsync(channel, "The licence volume");

        // switched on, it starts again with the program: a text written to its Transmit buffer reaches it (and is refused)
        host.Restart();
        channel = (CodabixDeviceChannel)((System.Collections.IEnumerable)host.GetDevice("SocketDevice").Channels).Cast<object>().Single();
        await WaitForAsync(() => channel.Control.Sequence == Codabix.EntityModel.Modules.CodabixModuleChannelControlSequence.Started);
        Assert.True((await host.WriteValueAsync(BufferNode(channel, "Transmit"), "hello"))!.Value.IsBad());
        channel.Stop();

        // nothing listens at the port
        var controller = StartLicensed(channel, "StandbyController");
        await WaitForAsync(() => channel.Status.Text.Contains("refused"));
        Invoke(controller, "Stop");
    }

    /// <summary>Adds a channel to the plugin's device; its Receive endpoint splits lines at CR+LF.</summary>
    internal static CodabixDeviceChannel AddChannel(ProjectHost host, int port)
    {
        var channel = host.AddChannel("SocketDevice", "LicensedDeviceChannel", "Peer");

        var settings = Children(((ICodabixEntity)channel.Settings).Binding.Node!);
        var receive = Children(Endpoint(channel, "Receive").Binding.Node!);
        using (var nodeLock = host.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
            Assert.All(nodeLock.WriteNodeValues(
                new(settings["Address"], new CodabixNodeValue("127.0.0.1")),
                new(settings["Port"], new CodabixNodeValue(port)),
                new(receive["LineEnding"], new CodabixNodeValue(2))), // CR+LF
                status => Assert.Equal("Good", status?.ToString() ?? "Good"));

        return channel;
    }

    private static ICodabixEntity Endpoint(CodabixDeviceChannel channel, string name) => (ICodabixEntity)Get(Get(channel, "Endpoints"), name);

    private static ICodabixNode BufferNode(CodabixDeviceChannel channel, string endpoint) => Children(Endpoint(channel, endpoint).Binding.Node!)["Buffer"];

    private static Dictionary<string, ICodabixNode> Children(ICodabixNode node) => node.Children.ToDictionary(n => n.Name!);
}
