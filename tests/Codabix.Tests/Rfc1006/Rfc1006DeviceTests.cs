using System.Net;
using System.Net.Sockets;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Tests.Engine;
using static Codabix.Tests.Engine.ProjectHost;

namespace Codabix.Tests.Rfc1006;

/// <summary>
/// The RFC-1006 device plugin in the running program: channels added to its device as the configuration does, in Server
/// and Client mode on 127.0.0.1 (a free port). Without a licence a channel gets no volume and does not connect, so the
/// tests start a channel's nodes and connection as a licensed channel's start does (ModuleChannelNodes.ij, stopped by ik).
/// </summary>
[Collection(EngineCollection.Name)]
public class Rfc1006DeviceTests
{
    [Fact]
    public async Task ServerAndClientChannels_ExchangeTextBothWays_AndTheClientSeesTheServerSwitchedOff()
    {
        using var host = new ProjectHost();
        host.Start();
        var port = GetFreePort();
        var (server, client) = (AddChannel(host, "Server"), AddChannel(host, "Client"));
        WriteSettings(host, server, 1, port, "0102", "0100");
        WriteSettings(host, client, 0, port, "0100", "0102");
        object? serverNodes = Start(host, server);
        var clientNodes = Start(host, client);
        try
        {
            await WaitForAsync(() => server.Status.Text == "Connected" && client.Status.Text == "Connected");

            Assert.False((await WriteAsync(host, client, "hello server")).IsBad());
            await WaitForAsync(() => Received(server) == "hello server");
            Assert.False((await WriteAsync(host, server, "hello client")).IsBad());
            await WaitForAsync(() => Received(client) == "hello client");

            // the server channel's stop closes the connection
            Invoke(serverNodes, "Stop");
            serverNodes = null;
            await WaitForAsync(() => client.Status.Text == "Disconnected");
        }
        finally
        {
            Invoke(clientNodes, "Stop");
            if (serverNodes != null)
                Invoke(serverNodes, "Stop");
        }
    }

    /// <summary>
    /// A channel switched on without a licence volume does not listen; a server drops a client whose called TSAP is not
    /// its own (after its confirm): the server never reports a connection, and the client's write fails.
    /// </summary>
    [Fact]
    public async Task AChannelWithoutLicenceVolume_DoesNotListen_AndAServerDropsAClientWhoseTsapDoesNotMatch()
    {
        using var host = new ProjectHost();
        host.Start();
        var unlicensedPort = GetFreePort();
        var (unlicensed, server, client) = (AddChannel(host, "Unlicensed"), AddChannel(host, "Server"), AddChannel(host, "Client"));
        WriteSettings(host, unlicensed, 1, unlicensedPort, "", "");
        await host.SwitchOnAsync(unlicensed);
        await WaitForAsync(() => unlicensed.Status.Text.StartsWith("Channel count exceeded"));
        using (var probe = new TcpClient())
            await Assert.ThrowsAsync<SocketException>(() => probe.ConnectAsync(IPAddress.Loopback, unlicensedPort));

        var port = GetFreePort();
        WriteSettings(host, server, 1, port, "0102", "0100");
        WriteSettings(host, client, 0, port, "0100", "0999");
        var serverNodes = Start(host, server);
        var clientNodes = Start(host, client);
        try
        {
            await WaitForAsync(() => client.Status.Text == "Disconnected");
            Assert.NotEqual("Connected", server.Status.Text);
            Assert.True((await WriteAsync(host, client, "nobody listens")).IsBad());
        }
        finally
        {
            Invoke(clientNodes, "Stop");
            Invoke(serverNodes, "Stop");
        }
    }

    /// <summary>Adds a channel named so to the plugin's device (the device's Save writes all its channels' settings as they hold them).</summary>
    private static CodabixDeviceChannel AddChannel(ProjectHost host, string name)
    {
        var channel = host.AddChannel("Rfc1006Device", "Codabix.Rfc1006DevicePlugin.Rfc1006Channel", name);
        Assert.Equal(name, channel.Binding.Node!.Name);
        return channel;
    }

    /// <summary>Writes a channel's settings (Mode: 0 Client, 1 Server) to their nodes, as a user does.</summary>
    private static void WriteSettings(ProjectHost host, CodabixDeviceChannel channel, int mode, int port, string localTsap, string remoteTsap)
    {
        var values = new Dictionary<string, object> { ["Mode"] = mode, ["Address"] = "127.0.0.1", ["Port"] = port, ["LocalTSAP"] = localTsap, ["RemoteTSAP"] = remoteTsap };
        using var nodeLock = host.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write);
        var settings = channel.Settings.Binding.Node!;
        Assert.All(nodeLock.WriteNodeValues(values.Select(v => new CodabixWriteNodeValueTuple(settings.FindNode(v.Key)!, new CodabixNodeValue(v.Value))).ToArray()),
            status => Assert.False(status!.Value.IsBad()));
    }

    /// <summary>Starts the channel's nodes and connection as a licensed channel's start does.</summary>
    private static object Start(ProjectHost host, CodabixDeviceChannel channel)
    {
        var nodes = Activator.CreateInstance(channel.GetType().Assembly.GetType("ModuleChannelNodes")!, host.GetService<ICodabixNodeService>(), channel, null)!;
        Invoke(nodes, "Start");
        return nodes;
    }

    private static ICodabixNode Node(CodabixDeviceChannel channel, string name)
    {
        return ((ICodabixEntity)Get(channel, "Nodes")).Binding.Node!.FindNode(name)!;
    }

    private static string? Received(CodabixDeviceChannel channel) => Node(channel, "Receive").Value?.Value as string;

    private static async Task<CodabixNodeValueStatus> WriteAsync(ProjectHost host, CodabixDeviceChannel channel, string text) =>
        await host.WriteValueAsync(Node(channel, "Transmit"), text) ?? default;
}
