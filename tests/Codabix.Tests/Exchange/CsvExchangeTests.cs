using System.Text;
using System.Xml.Linq;
using Codabix.CsvExchangePlugin;
using Codabix.Tests.Engine;

namespace Codabix.Tests.Exchange;

/// <summary>
/// A test against the SSH server named by CODABIX_TEST_SSH_HOST, _PORT, _USER and _PASSWORD (.ci/run starts one, the user's
/// home directory holds the files); skipped when they are not set.
/// </summary>
public sealed class SshFactAttribute : FactAttribute
{
    public SshFactAttribute()
    {
        if (CsvExchangeTests.SshServer == null)
        {
            this.Skip = "No SSH server: CODABIX_TEST_SSH_HOST, _PORT, _USER and _PASSWORD are not set.";
        }
    }
}

/// <summary>
/// The CSV Exchange plugin in the running program: the settings file (plugins/Codabix.CsvExchangePlugin/
/// Codabix.CsvExchangePlugin.Settings.xml) makes its channels; a channel runs only with a licence volume (none without a
/// licence), so its file sync (CsvFileServerSync with the storages, columns and triggers) is driven as StartCore joins it.
/// </summary>
[Collection(EngineCollection.Name)]
public class CsvExchangeTests
{
    internal static readonly (string Host, int Port, string User, string Password)? SshServer = GetSshServer();

    private static (string, int, string, string)? GetSshServer()
    {
        var values = new[] { "HOST", "PORT", "USER", "PASSWORD" }.Select(name => System.Environment.GetEnvironmentVariable("CODABIX_TEST_SSH_" + name)).ToArray();
        return values.Any(string.IsNullOrEmpty) ? null : (values[0]!, int.Parse(values[1]!), values[2]!, values[3]!);
    }

    private static ICodabixNode[] CreateValueNodes(ProjectHost project, params (string Name, CodabixTypeCode Type)[] nodes)
    {
        using var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write);
        return nodes.Select(n => lck.CreateNode(new CodabixNodeStructure
        {
            ParentIdentifier = lck.FindNode("/Nodes")!.Identifier, Name = n.Name, Type = CodabixNodeType.Value, ValueType = CodabixType.GetType(n.Type),
        })).ToArray();
    }

    private static void Write(ProjectHost project, ICodabixNode node, object value)
    {
        using var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write);
        lck.WriteNodeValues(new CodabixWriteNodeValueTuple(node, new CodabixNodeValue(value)));
    }

    /// <summary>The channel's file sync as CsvExchangeChannel.StartCore joins it.</summary>
    /// <summary>A project whose file access (the project settings' "files" section) allows its userdata directory.</summary>
    internal static ProjectHost StartProject()
    {
        ProjectHost? project = null;
        project = new ProjectHost(settings => settings.AccessSecurity = new Codabix.Security.CodabixAccessSecurity(Codabix.Security.CodabixFileAccessLevel.Normal,
            new[] { new Codabix.Security.CodabixFileAccessPermission(Path.Combine(project!.Directory, "userdata") + "/", Codabix.Security.CodabixFileAccess.Allow, Codabix.Security.CodabixFileAccess.Allow) }));
        project.Start();
        return project;
    }

    private static CsvFileServerSync StartSync(ProjectHost project, IObservableItem storage, IScopedResource resource, string filePath, CsvFileServerSyncMode mode,
        IEnumerable<ColumnBase> columns, List<NodeOperationBase> triggers, CsvFileServerSyncAction afterSync = CsvFileServerSyncAction.KeepFile)
    {
        var nodeService = project.GetService<ICodabixNodeService>();
        var writer = new CsvFileWriter(storage, CodabixNodeQueryExpression.Parse(filePath), true, ';');
        writer.GetColumns().AddRange(columns);
        var sync = new CsvFileServerSync(nodeService, new NodeServiceHolder(nodeService), writer, CsvFileServerSyncAction.KeepFile, null!, afterSync, null!, resource, triggers);
        sync.EnableMode(mode);
        sync.EnableTrigger(CsvFileServerSyncTrigger.FileChanged);
        sync.Start();
        return sync;
    }

    private static bool Eventually(Func<bool> condition) => SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10));

    [Fact]
    public void SettingsFile_MakesAChannelPerCsvLine_WithItsColumnsLinkedToTheNodes_AndItsTriggers()
    {
        using var project = new ProjectHost();
        project.Start();
        var nodes = CreateValueNodes(project, ("A", CodabixTypeCode.Int32), ("B", CodabixTypeCode.String));
        var settingsFile = Path.Combine(project.Directory, "plugins", "Codabix.CsvExchangePlugin", "Codabix.CsvExchangePlugin.Settings.xml");
        File.WriteAllText(settingsFile, """
            <Settings Version="V4"><CsvLines><CsvLine Id="In" SyncMode="FileToSystem" AfterSyncAction="TruncateFile">
            <File Path="%CodabixProjectDir%/userdata/in.csv" HasHeader="true" SyncInterval="200"><Column Node="/Nodes/A"/><Column Name="Text" Node="/Nodes/B"/></File>
            <Trigger Type="Command" Node="/Nodes/A" Value="1" ActionValue="0"/></CsvLine>
            <CsvLine Id="Out" SyncMode="SystemToFile"><File Path="%CodabixProjectDir%/userdata/out.csv"/></CsvLine></CsvLines></Settings>
            """);

        project.Restart();
        var applied = Eventually(() => !File.Exists(settingsFile));
        Assert.True(applied);
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock())
        {
            // each channel is named by its line's Id
            var channels = lck.FindNode("/Nodes/Exchange/CSV Exchange/Files")!.Children;
            Assert.Equal(new[] { "In", "Out" }, channels.Select(c => c.Name));
            var channel = channels[0];
            Assert.Equal(nodes.Select(n => n.Identifier), channel.FindNode("Columns")!.Children.Select(c => c.VirtualLinkDestination!.Identifier));
            Assert.Equal("Text", channel.FindNode("Columns")!.Children[1].DisplayName);
            // the Command trigger watches its node and, after the sync, writes its action's value to it
            var trigger = Assert.Single(channel.FindNode("Triggers")!.Children);
            var action = Assert.Single(trigger.FindNode("AfterWriteActions")!.Children);
            Assert.Equal(nodes[0].Identifier, trigger.FindNode("Node")!.VirtualLinkDestination!.Identifier);
            Assert.Equal((nodes[0].Identifier, (object)"0"), (action.FindNode("Node")!.VirtualLinkDestination!.Identifier, action.FindNode("Value")!.Value?.Value));
        }
    }

    [Fact]
    public void CsvLine_WrittenByToXElement_IsReadBackByFromXElement()
    {
        var line = XElement.Parse("""
            <CsvLine Id="Out" Active="false" SyncMode="SystemToFile" BeforeSyncAction="MoveFile" BeforeSyncMoveTo="/archive/" AfterSyncAction="KeepFile">
            <File Path="out.csv" HasHeader="true" ColumnSeparator="," SyncInterval="1500" StorageType="SftpFile" Server="127.0.0.1:2222" Username="u" Password="p">
            <Column Index="0" Name="Time" Node="/" Timestamp="TriggerTimestamp" TimestampFormat="yyyy"/><Column Node="/Nodes/A" TimeValueKind="DateTime" TimeFormat="HH:mm"/></File>
            <Trigger Type="Command" Interval="1000" Node="/Nodes/Cmd" Value="go" ActionValue="0" ActionNode="/Nodes/Cmd"/></CsvLine>
            """);

        var job = CsvSyncJob.FromXElement(line);

        Assert.Equal((',', 1500, CsvFileType.SftpFile, CsvFileServerSyncAction.MoveFile), (job.File.ColumnSeparator, job.File.SyncInterval, job.File.StorageType, job.BeforeSyncAction));
        Assert.Equal(line.ToString(), job.ToXElement().ToString());
        Assert.Equal(line.ToString(), CsvSyncJob.FromXElement(job.ToXElement()).ToXElement().ToString());
    }

    [Fact]
    public void FileToSystem_TheRowsOfALocalFile_BecomeNodeValues_ABadRowIsSkipped_AndTheFileIsTruncated()
    {
        using var project = StartProject();
        var nodes = CreateValueNodes(project, ("A", CodabixTypeCode.Int32), ("B", CodabixTypeCode.String));
        var file = Path.Combine(project.Directory, "userdata", "in.csv");
        File.WriteAllText(file, "A;B\r\n1;one\r\n2;\"two; quoted\"\r\nbad;x\r\n");
        var watcher = new FileWatcherHost(100);

        var sync = StartSync(project, new FileWatchHandler(watcher), watcher, "%CodabixProjectDir%/userdata/in.csv", CsvFileServerSyncMode.FileToSystem,
            new ColumnBase[] { new NodeChannelSettings(0, "A", nodes[0], null, null), new NodeChannelSettings(1, "B", nodes[1], null, null) }, new(),
            CsvFileServerSyncAction.TruncateFile);
        try
        {
            Assert.True(Eventually(() => new FileInfo(file).Length == 0));
            Assert.Equal((2, "two; quoted"), (nodes[0].Value!.Value, nodes[1].Value!.Value));
        }
        finally
        {
            sync.Exit();
        }
    }

    [Fact]
    public void SystemToFile_AnIntervalTrigger_AppendsRowsBelowTheHeader_AndRunsItsAfterWriteAction()
    {
        using var project = StartProject();
        var nodes = CreateValueNodes(project, ("A", CodabixTypeCode.Double), ("Written", CodabixTypeCode.Boolean));
        Write(project, nodes[0], 21.5);
        var file = Path.Combine(project.Directory, "userdata", "out.csv");
        var watcher = new FileWatcherHost(100);
        var trigger = new LockedNodeWatcher(project.GetService<ICodabixNodeService>(), 100, new() { (CsvExchangeActionTime.AfterWrite, nodes[1], "true") });

        var sync = StartSync(project, new FileWatchHandler(watcher), watcher, "%CodabixProjectDir%/userdata/out.csv", CsvFileServerSyncMode.SystemToFile,
            new ColumnBase[] { new TimestampColumn(0, "Time", TimestampKind.TriggerTimestamp, "yyyy"), new NodeChannelSettings(1, "A", nodes[0], null, null) }, new() { trigger });
        try
        {
            Assert.True(Eventually(() => File.Exists(file) && File.ReadAllLines(file).Length >= 3));
            Assert.True(Eventually(() => Equals(nodes[1].Value?.Value, true)));
        }
        finally
        {
            sync.Exit();
        }

        var lines = File.ReadAllLines(file);
        Assert.Equal("Time;A", lines[0]);
        Assert.All(lines.Skip(1), line => Assert.Equal(DateTime.Now.ToString("yyyy") + ";21.5", line));
    }

    [Fact]
    public void ValueChangeAndCommandTriggers_FireOnAChange_AndOnTheCommandValueOnce()
    {
        using var project = StartProject();
        var nodes = CreateValueNodes(project, ("Level", CodabixTypeCode.Int32), ("Command", CodabixTypeCode.String));
        var (changes, commands) = (0, 0);
        var change = new NodeSubscriber(nodes[0], new());
        var command = new ValueMatchTrigger(nodes[1], "go", new());
        change.Triggered += (_, _) => Interlocked.Increment(ref changes);
        command.Triggered += (_, _) => Interlocked.Increment(ref commands);
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
        {
            change.Execute(lck);
            command.Execute(lck);
        }

        Write(project, nodes[0], 1);
        Write(project, nodes[0], 2);
        foreach (var value in new[] { "go", "go", "stop", "go" })
            Write(project, nodes[1], value);

        Assert.True(Eventually(() => changes == 2 && commands == 2));
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
        {
            change.Execute(lck, out _);
            command.Execute(lck, out _);
        }

        Write(project, nodes[0], 3);
        Assert.Equal(2, changes);
    }

    [SshFact]
    public void SftpFile_IsRead_AndScpFile_IsWritten()
    {
        var (host, port, user, password) = SshServer!.Value;
        var server = host + ":" + port;
        var name = "csv-" + Guid.NewGuid().ToString("N")[..8];
        using var project = StartProject();
        var nodes = CreateValueNodes(project, ("A", CodabixTypeCode.Int32));
        using (var client = new Renci.SshNet.SftpClient(host, port, user, password))
        {
            client.Connect();
            client.WriteAllText(name + "-in.csv", "A\r\n7\r\n");
        }

        var sftp = new SftpConnectionSettings(server, user, password);
        var read = StartSync(project, new SftpConnectionWorker(sftp, 200), sftp, name + "-in.csv", CsvFileServerSyncMode.FileToSystem,
            new ColumnBase[] { new NodeChannelSettings(0, "A", nodes[0], null, null) }, new());
        try
        {
            Assert.True(Eventually(() => Equals(nodes[0].Value?.Value, 7)));
        }
        finally
        {
            read.Exit();
        }

        var scp = new ScpConnection(server, user, password);
        var trigger = new LockedNodeWatcher(project.GetService<ICodabixNodeService>(), 100, new());
        var write = StartSync(project, new ScpStorage(scp, 200), scp, name + "-out.csv", CsvFileServerSyncMode.SystemToFile,
            new ColumnBase[] { new NodeChannelSettings(0, "A", nodes[0], null, null) }, new() { trigger });
        using var check = new Renci.SshNet.SftpClient(host, port, user, password);
        check.Connect();
        try
        {
            Assert.True(Eventually(() => check.Exists(name + "-out.csv") && check.ReadAllText(name + "-out.csv").StartsWith("A\r\n7\r\n7\r\n")));
        }
        finally
        {
            write.Exit();
        }
    }
}
