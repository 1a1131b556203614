using System.Reflection;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Tests.Engine;
using static Codabix.Tests.Engine.ProjectHost;
using Opc.UaFx;
using Opc.UaFx.Server;

namespace Codabix.Tests.OpcUaClient;

/// <summary>
/// The OPC UA client device plugin in the running program against a server of the Opc.UaFx stand-in in this process
/// (opc.tcp://localhost:4841, a folder Plant with the variables Setpoint and Name, an event type Alarm with its fields): a channel added to the plugin's device
/// as the configuration does, whose Browse command creates the nodes of the server's nodes, which then read, write and
/// follow the server's values.
/// </summary>
[Collection(EngineCollection.Name)]
public class OpcUaClientDeviceTests
{
    private const string Address = "opc.tcp://localhost:4841";

    /// <summary>
    /// A saved channel (with an event subscription) loads again with the program (its members bound to their nodes), and
    /// without licence volume it neither connects nor simulates.
    /// </summary>
    [Fact]
    public async Task AChannelWithoutLicenceVolume_DoesNotConnect_NorSimulate()
    {
        using var host = new ProjectHost();
        host.Start();
        var saved = AddChannel(host, false);
        var events = (ICodabixEntity)Get(saved, "Events");
        using (var lck = host.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
            lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = events.Binding.Node!.Identifier, Name = "Alarms", Type = CodabixNodeType.Folder });
        await WaitForAsync(() => ((System.Collections.IEnumerable)events).Cast<object>().Any());
        host.Restart();
        Assert.DoesNotContain("Failed to post initialize plugin \"Codabix.OpcUaClientDevicePlugin", host.ReadServiceLog());
        var device = host.GetDevice("OpcUaClientDevice");
        var channel = (CodabixDeviceChannel)((System.Collections.IEnumerable)device.Channels).Cast<object>().Single();
        await host.SwitchOnWithoutLicenceAsync(channel);
        channel.Stop();

        var settings = channel.Settings;
        using (await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write))
        {
            settings.GetType().GetProperty("IsSimulation")!.SetValue(settings, true);
            settings.Save();
        }

        channel.Start();
        try
        {
            await WaitForAsync(() => channel.Status.Code == -1 && channel.Status.Text.StartsWith("Channel count exceeded"));
        }
        finally
        {
            channel.Stop();
        }
    }

    /// <summary>
    /// Behind the licence check (the worker as a licensed channel starts it): the Browse command creates the nodes of the
    /// server's nodes, which read the server's values, write to the server and follow its changes while subscribed; an event
    /// subscription's "Create conditions" creates its event type's fields; a node whose path names no node of the server,
    /// or no node id at all, reads as bad.
    /// </summary>
    [Fact]
    public async Task Browse_CreatesTheServersNodes_WhichReadWriteAndFollowTheServer()
    {
        var plant = new Plant();
        using var server = new OpcServer(Address, plant);
        server.Start();

        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host, false);
        var assembly = channel.GetType().Assembly;
        var tracker = Activator.CreateInstance(assembly.GetType("StatusTracker")!, channel.Status)!;
        var worker = Activator.CreateInstance(assembly.GetType("OpcUaNodeMonitor")!, tracker, channel, null)!;
        channel.GetType().GetField("ChannelWorker", BindingFlags.NonPublic | BindingFlags.Instance)!.SetValue(channel, worker);
        Invoke(worker, "Start");
        try
        {
            await WaitForAsync(() => channel.Status.Code == 1);
            var nodeService = host.GetService<ICodabixNodeService>();
            using (var lck = nodeService.EnterLock())
                await lck.ExecuteNodeCommandsAsync(channel.Binding.Node!.FindNode("Browse")!.Identifier, Array.Empty<CodabixNodeArgument>(), Array.Empty<CodabixNodeArgument>()).WaitAsync(TimeSpan.FromSeconds(20));

            var setpoint = FindNode(host, channel, "Plant", "Setpoint");
            Assert.Equal("ns=2;s=Plant/Setpoint", setpoint.Path);
            Assert.Equal(21, (await host.ReadValuesAsync(setpoint))[0].Value);
            Assert.Equal("Line 1", (await host.ReadValuesAsync(FindNode(host, channel, "Plant", "Name")))[0].Value);

            Assert.False((await host.WriteValueAsync(setpoint, 42))?.IsBad());
            Assert.Equal(42, plant.Setpoint.Value);

            using (var lck = nodeService.EnterLock())
                lck.SubscribeNodes(new[] { setpoint }, 100);
            plant.Setpoint.ApplyChanges(7, OpcStatusCode.Good, DateTime.UtcNow);
            await WaitForAsync(() => { using var lck = nodeService.EnterLock(); return Equals(setpoint.Value?.Value, 7); });

            // the context action "Create conditions" on an event subscription (its Browse) creates a node below its Data for each field of its event type
            var events = (ICodabixEntity)Get(channel, "Events");
            using (var lck = nodeService.EnterLock(CodabixNodeLockMode.Write))
                lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = events.Binding.Node!.Identifier, Name = "Alarms", Type = CodabixNodeType.Folder });
            ICodabixEntity subscription = null!;
            await WaitForAsync(() => (subscription = ((System.Collections.IEnumerable)events).Cast<ICodabixEntity>().FirstOrDefault()!) != null);
            using (var lck = nodeService.EnterLock(CodabixNodeLockMode.Write))
                lck.WriteNodeValues(new CodabixWriteNodeValueTuple(subscription.Binding.Node!.FindNode(new[] { "Settings", "TypeId" })!, new CodabixNodeValue("ns=2;s=Alarm")));

            Codabix.NodeConfiguration.ContextMenu.CodabixContextMenuAction create;
            using (var lck = nodeService.EnterLock(CodabixNodeLockMode.Write))
                create = Codabix.NodeConfiguration.CodabixNodeConfigurationExtensions.GetContextMenuActions(nodeService, new[] { (events.Binding.Node!, (Func<Codabix.NodeConfiguration.ContextMenu.CodabixContextMenuAction, bool>)(a => true)) }).Single(a => a.DisplayName == "Create conditions");
            await create.HandleActionAsync(subscription.Binding.Node!).WaitAsync(TimeSpan.FromSeconds(20));
            using (var lck = nodeService.EnterLock())
                Assert.Equal(new[] { "Message", "Severity" }, subscription.Binding.Node!.FindNode("Data")!.Children.Select(n => n.Name).OrderBy(n => n));

            foreach (var (path, error) in new[] { ("ns=2;s=Plant/Missing", "BadNodeIdUnknown"), ("Plant.Setpoint", "Invalid node id") })
            {
                using (var lck = nodeService.EnterLock(CodabixNodeLockMode.Write))
                    lck.UpdateNode(setpoint.Identifier, new CodabixNodeStructure { Path = path });
                var bad = (await host.ReadValuesAsync(setpoint))[0];
                Assert.True(bad.Status.IsBad());
                Assert.Contains(error, bad.Status.StatusText);
            }
        }
        finally
        {
            StopWorker(worker);
        }
    }

    /// <summary>The server's address space: Objects/Plant with Setpoint (Int32) and Name (String).</summary>
    private sealed class Plant : OpcNodeManager
    {
        public Plant()
            : base("http://codabix.tests/plant", Array.Empty<string>())
        {
        }

        public OpcDataVariableNode Setpoint { get; private set; } = null!;

        protected override IEnumerable<IOpcNode> CreateNodes(OpcNodeReferenceCollection references)
        {
            var folder = new OpcFolderNode(new OpcName("Plant"));
            references.Add(folder, OpcObjectTypes.ObjectsFolder);
            this.Setpoint = new OpcDataVariableNode(folder, new OpcName("Setpoint"), 21) { DataType = typeof(int) };
            _ = new OpcDataVariableNode(folder, new OpcName("Name"), "Line 1") { DataType = typeof(string) };
            var alarm = new OpcFolderNode(new OpcName("Alarm"));
            references.Add(alarm, OpcObjectTypes.ObjectsFolder);
            _ = new OpcDataVariableNode(alarm, new OpcName("Message")) { DataType = typeof(string) };
            _ = new OpcDataVariableNode(alarm, new OpcName("Severity")) { DataType = typeof(ushort) };
            return new[] { folder, alarm };
        }
    }

    /// <summary>Adds a channel to the plugin's device (its server address the test server's, in simulation mode or not).</summary>
    private static CodabixDeviceChannel AddChannel(ProjectHost host, bool isSimulation) =>
        host.AddChannel("OpcUaClientDevice", "OpcClientChannel", "Plant", Guid.NewGuid(), channel =>
        {
            var settings = channel.Settings;
            settings.GetType().GetProperty("IsSimulation")!.SetValue(settings, isSimulation);
            var application = Get(settings, "Application");
            application.GetType().GetProperty("ServerAddress")!.SetValue(application, Address);
        });

    /// <summary>A node under the channel's variables.</summary>
    private static ICodabixNode FindNode(ProjectHost host, CodabixDeviceChannel channel, params string[] path) =>
        host.FindNode((ICodabixEntity)Get(channel, "Variables"), path);
}
