extern alias S7;
using System.IO.Compression;
using System.Text;
using Codabix.Configuration;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;
using Codabix.NodeConfiguration.ContextMenu;
using Codabix.Host.Utils;
using Codabix.Tests.Engine;
using Codabix.Tests.Plugin;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.ProjectModel.Storage;
using S7::Codabix.S7DevicePlugin;
using static Codabix.Tests.Engine.ProjectHost;

namespace Codabix.Tests.S7;

/// <summary>
/// The S7 device plugin's channel against the IPS7Lnk.Advanced stand-in's in-memory PLC: its worker in the running program
/// (a channel added to the plugin's device, its settings written to their nodes), its Configure wizard on the node tree stand-in.
/// </summary>
[Collection(EngineCollection.Name)]
public class S7DevicePluginTests
{
    // the worker asks the project's access security whether it may connect out: a new project's settings (as the engine tests start one)
    static S7DevicePluginTests()
    {
        var directory = Directory.CreateTempSubdirectory("codabix-s7-").FullName;
        HostUtils.LoadOrCreateNewProjectSettings(directory, out var settings);
        CodabixProjectSettings.SaveToDirectory(directory, settings);
        CodabixProjectSettings.InitializeSingletonProjectSettings(directory);
    }

    // the worker completes the read/write tasks on its own thread: waiting (not awaiting) keeps the test off that thread
    private static T Wait<T>(Task<T> task)
    {
        Assert.True(task.Wait(TimeSpan.FromSeconds(10)));
        return task.Result;
    }

    private static (S7DeviceChannel Channel, NodeTreeStandIn Tree) BindChannel(Action<S7::S7DeviceChannelSettings> configure)
    {
        var tree = new NodeTreeStandIn();
        var channel = new S7DeviceChannel(Guid.NewGuid());
        configure(channel.S7Settings);
        channel.Binding.Bind(tree.EntityService, tree.Add("/Nodes/Channel", CodabixTypeCode.String).Proxy);
        channel.Variables.Binding.Bind(tree.EntityService, tree.Add("/Nodes/Channel/Variables", CodabixTypeCode.String).Proxy);
        return (channel, tree);
    }

    private static NodeTreeStandIn.Node AddVariable(S7DeviceChannel channel, NodeTreeStandIn tree, string address, CodabixTypeCode type)
    {
        var variable = new S7Variable();
        channel.Variables.Add(variable);
        var node = tree.Add(address, type);
        variable.Binding.Bind(tree.EntityService, node.Proxy);
        return node;
    }

    private static PlcDeviceConnection OpenPlc(string address)
    {
        var connection = new SimaticDevice(new IPDeviceEndPoint(address, 0, 2), SimaticDeviceType.S7300).CreateConnection();
        connection.Open();
        return connection;
    }

    /// <summary>Adds a channel to the plugin's device in the running program and writes its settings to their nodes, as a user does.</summary>
    private static CodabixDeviceChannel AddChannel(ProjectHost host, params (string Name, object Value)[] settings)
    {
        var channel = host.AddChannel("S7Device", "Codabix.S7DevicePlugin.S7DeviceChannel", "PLC", Guid.NewGuid());
        using var nodeLock = host.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write);
        Assert.All(nodeLock.WriteNodeValues(settings.Select(s => new CodabixWriteNodeValueTuple(channel.Settings.Binding.Node!.FindNode(s.Name)!, new CodabixNodeValue(s.Value))).ToArray()),
            status => Assert.False(status!.Value.IsBad()));
        return channel;
    }

    private static ICodabixNode AddVariable(ProjectHost host, CodabixDeviceChannel channel, string name, string address, CodabixTypeCode type) =>
        host.CreateVariable((ICodabixEntity)Get(channel, "Variables"), name, address, type);

    /// <summary>In the running program, the worker started behind the licence check takes the address written to its node.</summary>
    [Fact]
    public async Task AChannel_ReadsADbWordAndAFlagBit_AndWritesNodeValuesIntoThePlc()
    {
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host, ("Address", "127.0.0.1"));
        var word = AddVariable(host, channel, "Word", "DB1.DBW 2", CodabixTypeCode.UInt16);
        var bit = AddVariable(host, channel, "Bit", "M 0.1", CodabixTypeCode.Boolean);
        using var plc = OpenPlc("127.0.0.1");
        plc.WriteBytes("DB1.DBW 2", new byte[] { 0x12, 0x34 });
        plc.WriteBoolean("M 0.1", true);

        var worker = StartLicensed(channel, "Codabix.S7DevicePlugin.S7ChannelWorker");
        try
        {
            Assert.Equal(new object[] { (ushort)0x1234, true }, (await host.ReadValuesAsync(word, bit)).Select(v => v.Value));

            Assert.False((await host.WriteValueAsync(word, (ushort)0xBEEF))!.Value.IsBad());
            Assert.False((await host.WriteValueAsync(bit, false))!.Value.IsBad());
            Assert.Equal(new byte[] { 0xBE, 0xEF }, plc.ReadBytes("DB1.DBW 2", 2));
            Assert.False(plc.ReadBoolean("M 0.1"));
        }
        finally
        {
            StopWorker(worker);
        }
    }

    /// <summary>IsSimulation written to its node: switched on without a licence the channel is refused as a simulation; behind the check its writes stay away from the PLC.</summary>
    [Fact]
    public async Task AChannelInSimulationMode_KeepsTheValuesAwayFromThePlc()
    {
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host, ("Address", "127.0.0.1"), ("IsSimulation", true));
        await host.SwitchOnWithoutLicenceAsync(channel, "Channel count exceeded");
        channel.Stop();
        var word = AddVariable(host, channel, "Word", "DB7.DBW 0", CodabixTypeCode.UInt16);
        using var plc = OpenPlc("127.0.0.1");

        var worker = StartLicensed(channel, "Codabix.S7DevicePlugin.S7ChannelWorker");
        try
        {
            Assert.False((await host.WriteValueAsync(word, (ushort)7))!.Value.IsBad());
            Assert.Equal(new byte[2], plc.ReadBytes("DB7.DBW 0", 2));
        }
        finally
        {
            StopWorker(worker);
        }
    }

    /// <summary>Runs a context menu action of the channel's node (outside the lock, as the configuration does).</summary>
    private static Task<CodabixContextMenuResult> RunActionAsync(ProjectHost host, ICodabixEntity channel, string name)
    {
        var nodeService = host.GetService<ICodabixNodeService>();
        using (nodeService.EnterLock(CodabixNodeLockMode.ReadWrite))
            return CodabixNodeConfigurationExtensions.GetContextMenuActions(nodeService, new[] { (channel.Binding.Node!, (Func<CodabixContextMenuAction, bool>)(_ => true)) })
                .Single(a => a.DisplayName == name).HandleActionAsync(channel.Binding.Node!);
    }

    private static string[] ChildNames(ProjectHost host, ICodabixNode node)
    {
        using var nodeLock = host.GetService<ICodabixNodeService>().EnterLock();
        return node.Children.Select(c => c.Name).ToArray();
    }

    /// <summary>
    /// In the running program, Configure writes the file's settings into the channel's Settings nodes (the worker reads them
    /// at its start) and makes its variables, an Object folder with its nested one and no nodes of their members (also after
    /// a restart); Download Settings gives them back nested.
    /// </summary>
    [Fact]
    public async Task TheConfigureWizard_TakesAnS7SettingsFile_AndCreatesItsVariables()
    {
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host);
        var file = "<Data><Channel Address=\"10.1.2.3\" Rack=\"1\" Slot=\"3\" DeviceType=\"S71500\"><Variable Name=\"Speed\" Type=\"Word\" Address=\"DB1.DBW 2\" />"
            + "<Variable Name=\"Motor\" Type=\"Object\"><Variable Name=\"Rpm\" Type=\"DInt\" Address=\"DB2.DBD 4\" /></Variable></Channel></Data>";

        var wizard = (CodabixContextMenuWizardResult)await RunActionAsync(host, channel, "Configure");
        Assert.IsType<CodabixContextMenuVoidResult>(await wizard.ContinueWizardAsync(new object[] { new object[] { "plc.s7l", Convert.ToBase64String(Encoding.UTF8.GetBytes(file)) }, false }));

        Assert.Equal(new object?[] { "10.1.2.3", 1, 3, (int)S7DeviceChannelDeviceType.S71500 },
            new[] { "Address", "Rack", "Slot", "DeviceType" }.Select(name => host.ReadValue(host.FindNode(channel.Settings, name))));
        var variables = (ICodabixEntity)Get(channel, "Variables");
        Assert.Equal("DB2.DBD 4", host.FindNode(variables, "Motor", "Rpm").Path);
        var download = (CodabixContextMenuDownloadResult)await RunActionAsync(host, channel, "Download Settings");
        var names = System.Xml.Linq.XDocument.Load(new MemoryStream(download.ByteContent!)).Descendants("Variable").Select(v => v.Attribute("Name")!.Value + "/" + v.Parent!.Attribute("Name")?.Value);
        Assert.Equal(new[] { "Speed/", "Motor/", "Rpm/Motor" }, names);

        host.Restart();
        variables = (ICodabixEntity)Get(((System.Collections.IEnumerable)host.GetDevice("S7Device").Channels).Cast<ICodabixEntity>().Single(), "Variables");
        Assert.Equal(new[] { "Speed", "Motor" }, ChildNames(host, variables.Binding.Node!));
        Assert.Empty(ChildNames(host, host.FindNode(variables, "Speed")));
        Assert.Equal(new[] { "Rpm" }, ChildNames(host, host.FindNode(variables, "Motor")));
    }

    [Fact]
    public void Mistakes_AnAddressThatDoesNotParse_ARackOutOfRange_AFileWithABadAddress()
    {
        var (channel, tree) = BindChannel(s => s.Address = "127.0.0.1");
        var wrong = AddVariable(channel, tree, "DB1.DBW", CodabixTypeCode.UInt16);
        var worker = new S7ChannelWorker(channel, null);
        worker.Start();
        try
        {
            Wait(Assert.Single(wrong.Readers).ReadValuesAsync(new[] { wrong.Proxy }).ContinueWith(_ => 0));
            Assert.True(wrong.Value!.Status.IsBad());
            Assert.Contains("no valid PLC address", wrong.Value.Status.ToString());
        }
        finally
        {
            worker.PrepareStop();
            worker.Stop();
        }

        Assert.Throws<ArgumentOutOfRangeException>(() => channel.S7Settings.Rack = 65536);

        var file = Encoding.UTF8.GetBytes("<Data><Channel Address=\"127.0.0.1\"><Variable Name=\"X\" Type=\"Word\" Address=\"XY 1\" /></Channel></Data>");
        var wizard = new S7ImportWizard(tree.NodeService, channel);
        var error = Assert.Throws<ArgumentException>(() => wizard.ContinueWizardAsync(new object[] { new object[] { "plc.s7l", Convert.ToBase64String(file) }, false }).AsTask().GetAwaiter().GetResult());
        Assert.Contains("Address is invalid with value=\"XY 1\"", error.Message);
        Assert.Empty(tree.Created);
    }

    // a project archive (.s7zip) of a project the IPS7Lnk toolkit saves: a press and an oven
    private static byte[] ProjectArchive()
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory("codabix-s7zip-").FullName, "plant.xml");
        PlcProject project = PlcProject.Create(PlcProjectStore.Create(new PlcProjectStorage[] { new PlcProjectFile(path) }))!;
        project.Name = "Plant";
        project.Devices.Add(new SimaticDevice(new IPDeviceEndPoint("127.0.0.1", 0, 1), SimaticDeviceType.S71500) { Name = "Press" });
        project.Devices.Add(new SimaticDevice(new IPDeviceEndPoint("127.0.0.2", 1, 3), SimaticDeviceType.S7400) { Name = "Oven" });
        project.Save(path);
        using var archive = new MemoryStream();
        using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, leaveOpen: true))
            zip.CreateEntryFromFile(path, "plant.xml");
        return archive.ToArray();
    }

    [Fact]
    public void TheImportS7ProjectAction_TakesAnS7zipProject_AndConfiguresTheChannelAsTheChosenDevice()
    {
        var (channel, tree) = BindChannel(_ => { });
        var node = channel.Binding.Node!;
        var action = CodabixNodeConfigurationExtensions.GetContextMenuActions(tree.NodeService, new[] { (node, (Func<CodabixContextMenuAction, bool>)(_ => true)) })
            .Single(a => a.DisplayName == "Import S7 Project");
        var import = (CodabixContextMenuWizardResult)action.HandleActionAsync(node).GetAwaiter().GetResult();

        var upload = (CodabixContextMenuWizardResult)import.ContinueWizardAsync(new object?[] { null, new object[] { "plant.s7zip", Convert.ToBase64String(ProjectArchive()) } }).AsTask().GetAwaiter().GetResult();
        var devices = (CodabixContextMenuWizardUIComboboxControl)upload.UIEntries.ElementAt(1).Control;
        Assert.Equal(new[] { "Press", "Oven" }, devices.Entries);
        var result = upload.ContinueWizardAsync(new object?[] { null, 1, false }).AsTask().GetAwaiter().GetResult();

        Assert.IsType<CodabixContextMenuVoidResult>(result);
        Assert.Equal(("127.0.0.2", 1, 3, S7DeviceChannelDeviceType.S7400), (channel.S7Settings.Address, channel.S7Settings.Rack, channel.S7Settings.Slot, channel.S7Settings.DeviceType));

        // an archive that holds no project
        using var empty = new MemoryStream();
        using (var zip = new ZipArchive(empty, ZipArchiveMode.Create, leaveOpen: true))
            zip.CreateEntry("readme.txt");
        var error = Assert.Throws<ArgumentException>(() => import.ContinueWizardAsync(new object?[] { null, new object[] { "empty.s7zip", Convert.ToBase64String(empty.ToArray()) } }).AsTask().GetAwaiter().GetResult());
        Assert.StartsWith("Invalid activation file", error.Message);
    }
}
