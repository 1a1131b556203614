using System.Reflection;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Security;
using Codabix.Tests.Engine;
using static Codabix.Tests.Engine.ProjectHost;
using FubarDev.FtpServer;
using FubarDev.FtpServer.FileSystem.DotNet;
using Microsoft.Extensions.DependencyInjection;

namespace Codabix.Tests.Euromap;

/// <summary>
/// The EUROMAP 63 device plugin in the running program against a machine simulator on the channel's session directory
/// (the default %CodabixProjectDir%/userdata/EUROMAP-Session): a channel added to the plugin's device as the configuration
/// does, its worker started behind the licence check as a licensed channel starts it.
/// </summary>
[Collection(EngineCollection.Name)]
public class EuromapDeviceTests
{
    [Fact]
    public async Task AChannelWithoutLicenceVolume_DoesNotRun()
    {
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host);
        await host.SwitchOnWithoutLicenceAsync(channel);
    }

    /// <summary>A channel just made has its alarm filter under Events/Alarms/Settings, not among its own Settings; it (its reports, its events) is found again after a restart: the plugin loads it.</summary>
    [Fact]
    public void AChannel_IsLoadedAgainAfterARestart()
    {
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host, withReport: true);
        host.FindNode(channel, "Events", "Alarms", "Settings", "EventType");
        Assert.Throws<KeyNotFoundException>(() => host.FindNode(channel, "Settings", "EventType"));
        host.Restart();
        Assert.DoesNotContain("Failed to post initialize plugin \"Codabix.EuromapDevicePlugin", host.ReadServiceLog());
    }

    /// <summary>Browse (GETINFO) makes a node for each of the machine's parameters; reading them is a REPORT of the machine's values.</summary>
    [Fact]
    public async Task Browse_MakesTheParameterNodes_WhichReadTheMachinesValues()
    {
        using var host = new ProjectHost();
        host.Start();
        using var machine = new MachineSimulator(SessionDirectory(host));
        var channel = AddChannel(host);
        var worker = StartLicensed(channel, "EuromapDeviceWorker");
        try
        {
            await BrowseAsync(worker);

            var counter = host.FindNode(channel, "Parameters", "ActCntCyc");
            Assert.Equal("ActCntCyc", counter.Path);
            Assert.Equal("1234", Convert.ToString((await host.ReadValuesAsync(counter))[0].Value));
            Assert.Equal("Cap 38mm", (await host.ReadValuesAsync(host.FindNode(channel, "Parameters", "SetDescJob")))[0].Value);
            Assert.Contains(machine.Jobs, job => job.Contains("REPORT ") && job.Contains("PARAMETERS ActCntCyc"));
        }
        finally
        {
            StopWorker(worker);
        }
    }

    /// <summary>The channel's events (EVENT ... ALARMS) bring an alarm of the machine into the channel's Events/Alarms/Data nodes; they are aborted when the channel stops.</summary>
    [Fact]
    public async Task AnAlarm_ReachesTheAlarmNodes()
    {
        using var host = new ProjectHost();
        host.Start();
        using var machine = new MachineSimulator(SessionDirectory(host));
        var channel = AddChannel(host);
        ICodabixNode message, id;
        using (host.GetService<ICodabixNodeService>().EnterLock())
            (message, id) = (channel.Binding.Node.FindNode(new[] { "Events", "Alarms", "Data", "Message" })!, channel.Binding.Node.FindNode(new[] { "Events", "Alarms", "Data", "EventId" })!);
        var worker = StartLicensed(channel, "EuromapDeviceWorker");
        try
        {
            await WaitForAsync(() => machine.Jobs.Any(job => job.Contains("EVENT CBXALARMS ") && job.Contains(" ALARMS ")));
            machine.RaiseAlarm(17, "Heater zone 3 too cold");
            await WaitForAsync(() => Convert.ToString(host.ReadValue(message)) == "Heater zone 3 too cold");
            Assert.Equal(17, host.ReadValue(id));
        }
        finally
        {
            StopWorker(worker);
        }
        Assert.Contains(machine.Jobs, job => job.Contains("ABORT EVENT CBXALARMS"));
    }

    /// <summary>Over FTP (SessionStorageType Ftp; an FTP server on 127.0.0.1 serving the machine's directory) Browse and a read run as on a local directory.</summary>
    [Fact]
    public async Task OverFtp_BrowseAndAReadRun()
    {
        using var host = new ProjectHost();
        host.Start();
        using var machine = new MachineSimulator(SessionDirectory(host));
        var port = GetFreePort();
        var services = new ServiceCollection();
        services.Configure<DotNetFileSystemOptions>(options => options.RootPath = Path.Combine(host.Directory, "userdata"));
        services.Configure<FtpServerOptions>(options => (options.ServerAddress, options.Port) = ("127.0.0.1", port));
        services.AddFtpServer(builder => builder.UseDotNetFileSystem().EnableAnonymousAuthentication());
        using var provider = services.BuildServiceProvider();
        var ftpServer = provider.GetRequiredService<IFtpServerHost>();
        await ftpServer.StartAsync(CancellationToken.None);
        var channel = AddChannel(host, ("SessionStorageType", 1), ("SessionPath", "EUROMAP-Session"), ("FtpHostname", "127.0.0.1"), ("FtpPort", port), ("FtpUsername", "anonymous"),
            ("FtpPassword", CodabixPasswordSecurity.Instance.EncryptPassword("codabix@example.com")));
        var worker = StartLicensed(channel, "EuromapDeviceWorker");
        try
        {
            await BrowseAsync(worker);
            Assert.Equal("1234", Convert.ToString((await host.ReadValuesAsync(host.FindNode(channel, "Parameters", "ActCntCyc")))[0].Value));
            Assert.Contains(machine.Jobs, job => job.Contains("GETINFO "));
            Assert.Empty(Directory.GetFiles(SessionDirectory(host), "SESS*"));
        }
        finally
        {
            StopWorker(worker);
            await ftpServer.StopAsync(CancellationToken.None);
        }
    }

    /// <summary>A node write is a SET the machine applies; a parameter the machine does not know reads and writes as bad.</summary>
    [Fact]
    public async Task ANodeWrite_IsASetTheMachineApplies()
    {
        using var host = new ProjectHost();
        host.Start();
        using var machine = new MachineSimulator(SessionDirectory(host));
        var channel = AddChannel(host);
        var setpoint = CreateParameterNode(host, channel, "SetCntMld");
        var unknown = CreateParameterNode(host, channel, "SetNoSuch");
        var worker = StartLicensed(channel, "EuromapDeviceWorker");
        try
        {
            Assert.Null(await WriteValueAsync(host, setpoint, "750"));
            Assert.Equal("750", machine.Parameters["SetCntMld"]);
            Assert.Contains("SET SetCntMld \"750\"", machine.Jobs.Last());

            Assert.Contains("Unknown parameter SetNoSuch", await WriteValueAsync(host, unknown, "1"));
            var read = (await host.ReadValuesAsync(unknown))[0];
            Assert.True(read.Status.IsBad());
            Assert.Contains("Unknown parameter SetNoSuch", read.Status.StatusText);
        }
        finally
        {
            StopWorker(worker);
        }
    }

    /// <summary>A report of the channel (REPORT ... PARAMETERS) fills its parameter nodes with the machine's values, and is aborted when the channel stops.</summary>
    [Fact]
    public async Task AReport_FillsItsParameterNodes()
    {
        using var host = new ProjectHost();
        host.Start();
        using var machine = new MachineSimulator(SessionDirectory(host));
        var channel = AddChannel(host, withReport: true);
        var counter = CreateParameterNode(host, channel, "ActCntCyc", "Reports/Cycle/Parameters");
        var worker = StartLicensed(channel, "EuromapDeviceWorker");
        try
        {
            await WaitForAsync(() => Convert.ToString(host.ReadValue(counter)) == "1234");
            Assert.Contains(machine.Jobs, job => job.Contains("REPORT CYC1 ") && job.Contains("PARAMETERS ActCntCyc"));
        }
        finally
        {
            StopWorker(worker);
        }
        Assert.Contains(machine.Jobs, job => job.Contains("ABORT REPORT CYC1"));
    }

    /// <summary>A cyclic report (Schedule/Cyclic: a row each Time) fills its parameter nodes again with each row the machine writes.</summary>
    [Fact]
    public async Task ACyclicReport_FillsItsParameterNodesWithEachRow()
    {
        using var host = new ProjectHost();
        host.Start();
        using var machine = new MachineSimulator(SessionDirectory(host));
        var channel = AddChannel(host, withReport: true);
        var counter = CreateParameterNode(host, channel, "ActCntCyc", "Reports/Cycle/Parameters");
        WriteSettings(host, channel, "Reports/Cycle/Settings/Schedule/Cyclic", ("Enabled", true), ("Time", TimeSpan.FromSeconds(1)));
        var worker = StartLicensed(channel, "EuromapDeviceWorker");
        try
        {
            await WaitForAsync(() => Convert.ToString(host.ReadValue(counter)) == "1234");
            Assert.Contains(machine.Jobs, job => job.Contains("REPORT CYC1 ") && job.Contains("CYCLIC TIME 00:00:01"));
            machine.Parameters["ActCntCyc"] = "1235";
            await WaitForAsync(() => Convert.ToString(host.ReadValue(counter)) == "1235");
        }
        finally
        {
            StopWorker(worker);
        }
    }

    /// <summary>Writes setting nodes under the channel's node as a user writes them.</summary>
    internal static void WriteSettings(ProjectHost host, CodabixDeviceChannel channel, string parent, params (string Name, object Value)[] settings)
    {
        using var nodeLock = host.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write);
        var settingsNode = channel.Binding.Node.FindNode(parent.Split('/'))!;
        foreach (var (name, value) in settings)
            Assert.False(nodeLock.WriteNodeValues(new CodabixWriteNodeValueTuple(settingsNode.FindNode(name)!, new CodabixNodeValue(value))).Single()?.IsBad());
    }

    /// <summary>Download puts a data set into the machine (DOWNLOAD), Upload reads it back (UPLOAD); an unknown data set fails.</summary>
    [Fact]
    public async Task DownloadAndUpload_MoveADataSet()
    {
        using var host = new ProjectHost();
        host.Start();
        using var machine = new MachineSimulator(SessionDirectory(host));
        var channel = AddChannel(host);
        var worker = StartLicensed(channel, "EuromapDeviceWorker");
        try
        {
            var content = new byte[] { 1, 2, 3, 250 };
            await RunAsync(worker, "DownloadAsync", "MOLD1", new ReadOnlyMemory<byte>(content));
            Assert.Equal(content, machine.DataSets["MOLD1"]);

            machine.DataSets["MOLD1"] = new byte[] { 9, 8, 7 };
            var upload = (Task<byte[]>)Invoke(worker, "UploadAsync", "MOLD1")!;
            Assert.Equal(new byte[] { 9, 8, 7 }, await upload.WaitAsync(TimeSpan.FromSeconds(20)));

            var error = await Assert.ThrowsAnyAsync<Exception>(() => ((Task<byte[]>)Invoke(worker, "UploadAsync", "NOSUCH")!).WaitAsync(TimeSpan.FromSeconds(20)));
            Assert.Contains("Unknown data set NOSUCH", error.Message);
        }
        finally
        {
            StopWorker(worker);
        }
        Assert.Empty(Directory.GetFiles(SessionDirectory(host), "*.DAT"));
    }

    /// <summary>A session directory that does not exist is the channel's error; a machine that does not answer in time reads as bad.</summary>
    [Fact]
    public async Task AMissingSessionDirectory_AndAMachineThatDoesNotAnswer_AreErrors()
    {
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host, ("OperationTimeout", 1000));
        var counter = CreateParameterNode(host, channel, "ActCntCyc");
        var worker = StartLicensed(channel, "EuromapDeviceWorker");
        try
        {
            await WaitForAsync(() => channel.Status.Code == -1);
            Assert.Contains("does not exist", channel.Status.Text);

            using var machine = new MachineSimulator(SessionDirectory(host)) { Answering = false };
            await WaitForAsync(() => channel.Status.Code == 1);
            var read = (await host.ReadValuesAsync(counter))[0];
            Assert.True(read.Status.IsBad());
            await WaitForAsync(() => Directory.GetFiles(SessionDirectory(host), "*.REQ").Length == 0);
        }
        finally
        {
            StopWorker(worker);
        }
    }

    internal static string SessionDirectory(ProjectHost host) => Directory.CreateDirectory(Path.Combine(host.Directory, "userdata", "EUROMAP-Session")).FullName;

    /// <summary>Adds a channel to the plugin's device, with the given settings (the rest their defaults).</summary>
    internal static CodabixDeviceChannel AddChannel(ProjectHost host, params (string Name, object Value)[] settings) => AddChannel(host, false, settings);

    /// <summary>Adds a channel (with a report of the default settings) to the plugin's device.</summary>
    internal static CodabixDeviceChannel AddChannel(ProjectHost host, bool withReport, params (string Name, object Value)[] settings)
    {
        var device = (ICodabixDevice)((ICodabixEntityService)host.GetService<ICodabixDeviceService>()).GetEntities().Single(d => d.GetType().Name == "EuromapDevice");
        var channel = (CodabixDeviceChannel)Activator.CreateInstance(device.GetType().Assembly.GetType("FileDeviceChannel")!, true)!;
        channel.Name = "Machine";
        using (var nodeLock = host.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
        {
            device.Channels.GetType().GetMethod("Add", new[] { channel.GetType() })!.Invoke(device.Channels, new object[] { channel });
            if (withReport)
            {
                var reports = channel.GetType().GetProperty("Reports")!.GetValue(channel)!;
                var report = (CodabixEntityObject)reports.GetType().GetMethod("Add", Type.EmptyTypes)!.Invoke(reports, null)!;
                report.SetValue("Name", "Cycle");
                ((CodabixEntityObject)report.GetType().GetProperty("Settings")!.GetValue(report)!).SetValue("ReportName", "CYC1");
            }
            device.Save();
            var settingsNode = channel.Binding.Node.FindNode("Settings")!;
            foreach (var (name, value) in settings)
                Assert.False(nodeLock.WriteNodeValues(new CodabixWriteNodeValueTuple(settingsNode.FindNode(name)!, new CodabixNodeValue(value))).Single()?.IsBad());
        }
        return channel;
    }

    /// <summary>A value node under the channel's Parameters whose path is the machine's parameter name.</summary>
    internal static ICodabixNode CreateParameterNode(ProjectHost host, CodabixDeviceChannel channel, string name, string parent = "Parameters")
    {
        using var nodeLock = host.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write);
        return nodeLock.CreateNode(new CodabixNodeStructure
        {
            ParentIdentifier = channel.Binding.Node.FindNode(parent.Split('/'))!.Identifier,
            Name = name,
            Type = CodabixNodeType.Value,
            ValueType = CodabixType.GetType(CodabixTypeCode.String),
            Path = name,
            PathType = CodabixType.GetType(CodabixTypeCode.String),
        });
    }

    /// <summary>Writes the node to the machine; the status text of a failed write, or null.</summary>
    private static async Task<string?> WriteValueAsync(ProjectHost host, ICodabixNode node, object value)
    {
        var status = await host.WriteValueAsync(node, value);
        return status?.IsBad() == true ? status.Value.StatusText : null;
    }

    /// <summary>The channel's Browse (the worker's job of no request).</summary>
    internal static Task BrowseAsync(object worker) => ((Task)worker.GetType().GetMethods(BindingFlags.NonPublic | BindingFlags.Instance)
        .Single(m => m.Name == "RunRequestAsync" && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType.Name == "BaseRequest").Invoke(worker, new object?[] { null })!).WaitAsync(TimeSpan.FromSeconds(20));

    internal static Task RunAsync(object worker, string method, params object?[] arguments) => ((Task)Invoke(worker, method, arguments)!).WaitAsync(TimeSpan.FromSeconds(20));

    internal static object? Invoke(object target, string method, params object?[] arguments)
    {
        var candidates = target.GetType().GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
            .Where(m => m.Name == method && m.GetParameters().Length == arguments.Length
                && m.GetParameters().Zip(arguments).All(p => p.Second == null ? !p.First.ParameterType.IsValueType : p.First.ParameterType.IsInstanceOfType(p.Second)));
        return candidates.First().Invoke(target, arguments);
    }
}
