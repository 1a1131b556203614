using System.Reflection;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.Tests.Engine;
using Codabix.Tests.Http;
using Newtonsoft.Json.Linq;

namespace Codabix.Tests.Exchange;

/// <summary>
/// The XML Exchange plugin in the running program, configured through the engine's JSON API as a user configures it in the
/// node tree: the module and a channel ("Documents/Doc1") activated through their Control/IsActive nodes, a variable with
/// the path of an element of the channel's XML file. Without a licence the channel's worker answers with the licence error;
/// the file I/O is run by the worker a licensed channel starts, with the channel's methods run as node commands.
/// </summary>
[Collection(EngineCollection.Name)]
public class XmlExchangeTests
{
    private const string Module = "/Nodes/Exchange/XML Exchange";

    private static async Task<JObject> PostAsync(RunningProject project, string operation, JToken items)
    {
        var request = new JObject { ["UserName"] = "admin", ["UserLogin"] = "admin", ["AdminLogin"] = "1234", [operation] = items };
        var (_, answer) = await project.PostJsonAsync(request);
        Assert.Equal(0, (int)answer[operation]!["status"]!["code"]!);
        return answer;
    }

    private static async Task<JToken?> ReadAsync(RunningProject project, string path, int? maxAge = null)
    {
        var item = new JObject { ["Path"] = path };
        if (maxAge != null)
            item["maxage"] = maxAge;
        var (_, answer) = await project.PostJsonAsync(new JObject { ["UserName"] = "admin", ["UserLogin"] = "admin", ["AdminLogin"] = "1234", ["read"] = item });
        return answer["read"]!["nodes"]![0]!["values"]?.FirstOrDefault();
    }

    private static async Task<JToken> WaitForNodeAsync(RunningProject project, string path)
    {
        for (var i = 0; i < 100; i++)
        {
            var (_, answer) = await project.PostJsonAsync(new JObject { ["UserName"] = "admin", ["UserLogin"] = "admin", ["AdminLogin"] = "1234", ["read"] = new JObject { ["Path"] = path } });
            var node = answer["read"]!["nodes"]![0]!;
            if (node["status"] == null)
                return node;
            await Task.Delay(100);
        }

        throw new TimeoutException(path + " was not created.");
    }

    /// <summary>
    /// A channel added as a node under Documents gets its entity nodes (Settings, DocumentElement, Control) and, once
    /// active, its worker serves the variables. Without a licence the plugin has no licence volume: the channel's worker
    /// answers every read with its licence error (the check stays in force) instead of the file's values.
    /// </summary>
    [Fact]
    public async Task Channel_StartsAndServesItsVariables_UnderTheLicenceVolumeCheck()
    {
        using var project = new RunningProject().Start();
        Directory.CreateDirectory(Path.Combine(project.Directory, "userdata"));
        File.WriteAllText(Path.Combine(project.Directory, "userdata", "file.xml"), "<Plant><Temperature>21.5</Temperature></Plant>");

        await PostAsync(project, "write", new JObject { ["Path"] = Module + "/Control/IsActive", ["Value"] = true });
        await PostAsync(project, "create", new JObject { ["WithPath"] = Module + "/Documents", ["Path"] = "Doc1", ["nodeType"] = "FOLDER" });
        var documentElement = await WaitForNodeAsync(project, Module + "/Documents/Doc1/DocumentElement");
        await WaitForNodeAsync(project, Module + "/Documents/Doc1/Control/IsActive");

        await PostAsync(project, "edit", new JObject { ["NodeID"] = documentElement["id"], ["path"] = "Plant" });
        await PostAsync(project, "create", new JObject
        {
            ["WithPath"] = Module + "/Documents/Doc1/DocumentElement", ["Path"] = "Temperature", ["nodeType"] = "VALUE", ["valueType"] = "DOUBLE", ["path"] = "Temperature",
        });
        await PostAsync(project, "write", new JObject { ["Path"] = Module + "/Documents/Doc1/Control/IsActive", ["Value"] = true });

        JToken? value = null;
        for (var i = 0; i < 100 && value?["Status"] == null; i++)
        {
            value = await ReadAsync(project, Module + "/Documents/Doc1/DocumentElement/Temperature", 1);
            await Task.Delay(100);
        }

        Assert.Equal("simulated error:0", (string?)value?["Status"]);
        Assert.Equal("<Plant><Temperature>21.5</Temperature></Plant>", File.ReadAllText(Path.Combine(project.Directory, "userdata", "file.xml")));
    }

    /// <summary>
    /// Behind the licence check (the worker as a licensed channel starts it): Browse creates the variables of the file's
    /// elements; a read reads the file as it is now, a write writes the value into the file and creates a missing element.
    /// </summary>
    [Fact]
    public async Task Implicit_Browse_CreatesTheVariables_WhichReadAndWriteTheFile()
    {
        using var host = CsvExchangeTests.StartProject();
        var file = WriteFile(host, "<Plant><Temperature>21.5</Temperature><Pump><Speed>3</Speed></Pump></Plant>");
        var (channel, worker) = StartChannel(host, explicitMode: false);
        try
        {
            await RunMethodAsync(host, channel, "Browse");
            var (temperature, speed) = (FindVariable(host, channel, "Temperature"), FindVariable(host, channel, "Pump", "Speed"));
            Assert.Equal(("Temperature", "Speed"), ((string)temperature.Path!, (string)speed.Path!));

            File.WriteAllText(file, "<Plant><Temperature>22.5</Temperature><Pump><Speed>4</Speed></Pump></Plant>");
            Assert.Equal(new object[] { 22.5, 4L }, (await host.ReadValuesAsync(temperature, speed)).Select(v => v.Value));

            // a path from the document that selects a text node reads the text, beside the other variables
            ICodabixNode text;
            using (var nodeLock = await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write))
                text = nodeLock.CreateNode(new CodabixNodeStructure { Name = "Text", ParentIdentifier = temperature.Parent!.Identifier, Type = CodabixNodeType.Value,
                    ValueType = CodabixType.GetType(CodabixTypeCode.String), Path = "/Plant/Temperature/text()" });
            Assert.Equal(new object[] { 22.5, "22.5" }, (await host.ReadValuesAsync(temperature, text)).Select(v => v.Value));

            ICodabixNode level;
            using (var nodeLock = await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write))
                level = nodeLock.CreateNode(new CodabixNodeStructure { Name = "Level", ParentIdentifier = speed.Parent!.Identifier, Type = CodabixNodeType.Value,
                    ValueType = CodabixType.GetType(CodabixTypeCode.Double), Path = "Tank/Level" });
            await WriteAsync(host, (temperature, 23.25), (level, 0.5));
            Assert.Equal("<Plant><Temperature>23.25</Temperature><Pump><Speed>4</Speed><Tank><Level>0.5</Level></Tank></Pump></Plant>",
                System.Xml.Linq.XDocument.Load(file).ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
        }
        finally
        {
            ProjectHost.StopWorker(worker);
        }
    }

    /// <summary>
    /// Explicit mode, behind the licence check: Load reads the file into the variables; Save writes their values into the
    /// subscription copy, which then replaces the file.
    /// </summary>
    [Fact]
    public async Task Explicit_Load_ReadsTheFile_AndSave_ReplacesItWithTheValues()
    {
        using var host = CsvExchangeTests.StartProject();
        var file = WriteFile(host, "<Plant><Temperature>21.5</Temperature></Plant>");
        var (channel, worker) = StartChannel(host, explicitMode: true);
        try
        {
            await RunMethodAsync(host, channel, "Browse");
            var temperature = FindVariable(host, channel, "Temperature");
            await RunMethodAsync(host, channel, "Load");
            Assert.Equal(21.5, (await host.ReadValuesAsync(temperature))[0].Value);

            await WriteAsync(host, (temperature, 30.25));
            Assert.Equal("<Plant><Temperature>21.5</Temperature></Plant>", File.ReadAllText(file));
            await RunMethodAsync(host, channel, "Save");
            Assert.Equal("<Plant><Temperature>30.25</Temperature></Plant>", System.Xml.Linq.XDocument.Load(file).ToString(System.Xml.Linq.SaveOptions.DisableFormatting));
            Assert.False(File.Exists(Path.Combine(Path.GetDirectoryName(file)!, "file.subscription.xml")));
        }
        finally
        {
            ProjectHost.StopWorker(worker);
        }
    }

    /// <summary>
    /// Without a licence (the worker an unlicensed channel starts: its fixed error 0) Browse is refused by the worker, as
    /// Load and Save are: the file is not read and no variable is made.
    /// </summary>
    [Fact]
    public async Task Browse_WithoutALicence_IsRefusedByTheWorker()
    {
        using var host = CsvExchangeTests.StartProject();
        WriteFile(host, "<Plant><Temperature>21.5</Temperature></Plant>");
        var (channel, worker) = StartChannel(host, explicitMode: false, fixedErrorCode: 0L);
        try
        {
            var error = await Assert.ThrowsAnyAsync<Exception>(() => RunMethodAsync(host, channel, "Browse"));
            Assert.Contains("simulated error:0", error.ToString());
            Assert.Empty(FindVariable(host, channel).Children);
        }
        finally
        {
            ProjectHost.StopWorker(worker);
        }
    }

    private static string WriteFile(ProjectHost host, string content)
    {
        var file = Path.Combine(host.Directory, "userdata", "file.xml");
        Directory.CreateDirectory(Path.GetDirectoryName(file)!);
        File.WriteAllText(file, content);
        return file;
    }

    /// <summary>
    /// Adds a channel with the default FilePath and the document element "Plant" to the module (as the configuration adds it)
    /// and starts the worker a licensed channel's StartCore makes (the channel itself is not switched on: without licence
    /// volume it would start the worker that answers with the licence error, made with <paramref name="fixedErrorCode"/>).
    /// </summary>
    private static (CodabixExchangeChannel Channel, object Worker) StartChannel(ProjectHost host, bool explicitMode, long? fixedErrorCode = null)
    {
        var module = (CodabixEntity)((ICodabixEntityService)host.GetService<ICodabixExchangeService>()).GetEntities().Single(e => e.GetType().Name == "XmlExchangeModule");
        CodabixExchangeChannel channel;
        using (var nodeLock = module.Binding.Service.LockWrite())
        {
            var channels = module.GetType().GetProperty("Channels")!.GetValue(module)!;
            channel = (CodabixExchangeChannel)channels.GetType().GetMethod("Add", Type.EmptyTypes)!.Invoke(channels, null)!;
            channel.Name = "Doc1";
            module.Save();
            nodeLock.UpdateNode(channel.Binding.Node!.FindNode(new[] { "DocumentElement" })!.Identifier, new CodabixNodeStructure { Path = "Plant" });
            if (explicitMode)
                nodeLock.WriteNodeValues(new CodabixWriteNodeValueTuple(channel.Binding.Node.FindNode(new[] { "Settings", "ExchangeMode" })!, new CodabixNodeValue(1)));
        }

        var worker = Activator.CreateInstance(channel.GetType().Assembly.GetType("XmlExchangeChannelWorker")!, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
            null, new object?[] { channel, fixedErrorCode }, null)!;
        channel.GetType().BaseType!.GetField("channelWorker", BindingFlags.Instance | BindingFlags.NonPublic)!.SetValue(channel, worker);
        worker.GetType().GetMethod("Start")!.Invoke(worker, null);
        return (channel, worker);
    }

    private static ICodabixNode FindVariable(ProjectHost host, CodabixExchangeChannel channel, params string[] path)
        => host.FindNode(channel, path.Prepend("DocumentElement").ToArray());

    /// <summary>Runs the channel's entity method as a node command.</summary>
    private static async Task RunMethodAsync(ProjectHost host, CodabixExchangeChannel channel, string method)
    {
        using var nodeLock = await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write);
        await nodeLock.ExecuteNodeCommandsAsync(channel.Binding.Node!.FindNode(new[] { method })!.Identifier, Array.Empty<CodabixNodeArgument>(), Array.Empty<CodabixNodeArgument>())
            .WaitAsync(TimeSpan.FromSeconds(20));
    }

    private static async Task WriteAsync(ProjectHost host, params (ICodabixNode Node, object Value)[] values)
    {
        using var nodeLock = await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write);
        var statuses = await nodeLock.WriteNodeValuesAsync(values.Select(v => new CodabixWriteNodeValueTuple(v.Node, new CodabixNodeValue(v.Value))).ToArray()).WaitAsync(TimeSpan.FromSeconds(20));
        Assert.All(statuses, status => Assert.False(status?.IsBad(), status?.StatusText));
    }
}
