using System.Net;
using System.Reflection;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Security;
using Codabix.Tests.Engine;
using static Codabix.Tests.Engine.ProjectHost;
using MQTTnet;
using MQTTnet.Protocol;
using MQTTnet.Server;

namespace Codabix.Tests.Devices;

/// <summary>
/// The MQTT client device plugin in the running program against an MQTTnet broker on 127.0.0.1: a channel with a topic folder
/// and variable is added to the plugin's device and saved (its entity records), its broker address written to its setting node.
/// </summary>
[Collection(EngineCollection.Name)]
public class MqttClientDeviceTests
{
    [Fact]
    public async Task Channel_WritesReceivedPayloadsIntoItsNodes_AndPublishesValuesWrittenToThem()
    {
        await using var broker = await Broker.StartAsync();
        using var host = new ProjectHost();
        host.Start();
        var (channel, node) = AddChannel(host, broker.Port);
        var bridge = StartLicensed(channel, "MqttBridge");

        Assert.Equal("plant/temperature", await broker.Subscribed.Task.WaitAsync(TimeSpan.FromSeconds(10)));

        using var peer = new MqttClientFactory().CreateMqttClient();
        await peer.ConnectAsync(new MqttClientOptionsBuilder().WithTcpServer("127.0.0.1", broker.Port).Build());
        var published = new TaskCompletionSource<string>();
        peer.ApplicationMessageReceivedAsync += e => { published.TrySetResult(e.ApplicationMessage.ConvertPayloadToString()); return Task.CompletedTask; };

        // a payload published to the topic (folder/variable) becomes the node's value
        await peer.PublishStringAsync("plant/temperature", "21.5");
        await WaitForAsync(() => host.ReadValue(node) as string == "21.5");

        // a value written to the node is published to its topic (MQTT 3.1.1, the default: without a payload format indicator)
        await peer.SubscribeAsync("plant/temperature");
        Assert.Equal("Good", (await host.WriteValueAsync(node, "30"))?.ToString() ?? "Good");
        Assert.Equal("30", await published.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Invoke(bridge, "Stop");
    }

    [Fact]
    public async Task Channel_RefusedByTheBroker_ShowsTheReasonInItsStatus()
    {
        await using var broker = await Broker.StartAsync();
        using var host = new ProjectHost();
        host.Start();
        var (channel, _) = AddChannel(host, broker.Port, ("ann", "wrong"));

        // without a licence the channel's volume is 0: it does not connect
        await host.SwitchOnWithoutLicenceAsync(channel, "The licence volume");

        // switched on, it starts again with the program, its settings found again in their nodes
        host.Restart();
        channel = (CodabixDeviceChannel)((System.Collections.IEnumerable)host.GetDevice("MqttClientDevice").Channels).Cast<object>().Single();
        await WaitForAsync(() => channel.Control.Sequence == Codabix.EntityModel.Modules.CodabixModuleChannelControlSequence.Started);
        channel.Stop();

        var bridge = StartLicensed(channel, "MqttBridge");
        await WaitForAsync(() => channel.Status.Text.Contains("BadUserNameOrPassword"));
        Invoke(bridge, "Stop");
    }

    [Fact]
    public async Task RefusedMqttAndSocketChannels_AnswerAValueWrittenToTheirNodesBad_AndTheProgramStops()
    {
        using var host = new ProjectHost();
        host.Start();
        var (mqtt, node) = AddChannel(host, GetFreePort());
        var socket = Socket.SocketDeviceTests.AddChannel(host, GetFreePort());

        // without a licence neither channel connects: a value written to its node is refused at once
        await host.SwitchOnWithoutLicenceAsync(mqtt, "The licence volume");
        await host.SwitchOnWithoutLicenceAsync(socket, "The licence volume");
        Assert.True((await host.WriteValueAsync(node, "30"))!.Value.IsBad());
        Assert.True((await host.WriteValueAsync(host.FindNode(socket, "Endpoints", "Transmit", "Buffer"), "hello"))!.Value.IsBad());
        await Task.Run(host.Stop).WaitAsync(TimeSpan.FromSeconds(30));
    }

    /// <summary>Adds a channel (topic folder "plant" with the variable "temperature") to the plugin's device: the channel and the variable's node.</summary>
    private static (CodabixDeviceChannel Channel, ICodabixNode Node) AddChannel(ProjectHost host, int port, (string User, string Password)? login = null)
    {
        var variableType = host.GetDevice("MqttClientDevice").GetType().Assembly.GetType("ModuleVariable")!;
        object NewVariable(string name, Array children) =>
            Activator.CreateInstance(variableType, BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { name, children }, null)!;
        var variable = NewVariable("temperature", Array.CreateInstance(variableType, 0));
        var folder = Array.CreateInstance(variableType, 1);
        folder.SetValue(variable, 0);
        var channel = host.AddChannel("MqttClientDevice", "MqttDeviceChannel", "Broker", configure: added => Invoke(Get(added, "Topics"), "Add", NewVariable("plant", folder)));

        // the broker address is written as a user writes a setting: as the value of its setting node
        // (a password encrypted, as the configurator does)
        var settings = ((ICodabixEntity)Get(channel.Settings, "Application")).Binding.Node.Children.ToDictionary(n => n.Name!);
        var values = new List<CodabixWriteNodeValueTuple> { new(settings["ServerAddress"], new CodabixNodeValue($"mqtt.tcp://127.0.0.1:{port}")) };
        if (login is var (user, password))
        {
            values.Add(new(settings["LoginType"], new CodabixNodeValue(1))); // UserPassword
            values.Add(new(settings["LoginName"], new CodabixNodeValue(user)));
            values.Add(new(settings["LoginPassword"], new CodabixNodeValue(CodabixPasswordSecurity.Instance.EncryptPassword(password))));
        }

        using (var nodeLock = host.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
            Assert.All(nodeLock.WriteNodeValues(values), status => Assert.Equal("Good", status?.ToString() ?? "Good"));

        return (channel, (ICodabixNode)Get(variable, "Node"));
    }

    /// <summary>An MQTTnet broker on 127.0.0.1 that accepts no login or ann/secret.</summary>
    private sealed class Broker : IAsyncDisposable
    {
        private readonly MqttServer server;

        private Broker(MqttServer server, int port) => (this.server, this.Port) = (server, port);

        public int Port { get; }

        public TaskCompletionSource<string> Subscribed { get; } = new();

        public static async Task<Broker> StartAsync()
        {
            int port = GetFreePort();

            var server = new MqttServerFactory().CreateMqttServer(new MqttServerOptionsBuilder().WithDefaultEndpoint()
                .WithDefaultEndpointBoundIPAddress(IPAddress.Loopback).WithDefaultEndpointPort(port).Build());
            var broker = new Broker(server, port);
            server.ValidatingConnectionAsync += e =>
            {
                if (!string.IsNullOrEmpty(e.UserName) && (e.UserName, e.Password) != ("ann", "secret"))
                    e.ReasonCode = MqttConnectReasonCode.BadUserNameOrPassword;
                return Task.CompletedTask;
            };
            server.ClientSubscribedTopicAsync += e => { broker.Subscribed.TrySetResult(e.TopicFilter.Topic); return Task.CompletedTask; };
            await server.StartAsync();
            return broker;
        }

        public async ValueTask DisposeAsync()
        {
            await this.server.StopAsync();
            this.server.Dispose();
        }
    }
}
