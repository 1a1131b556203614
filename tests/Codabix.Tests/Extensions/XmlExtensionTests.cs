using System.Net.WebSockets;
using Codabix.NodeConfiguration;
using Codabix.Plugin;
using Codabix.Tests.Http;
using Newtonsoft.Json.Linq;

namespace Codabix.Tests.Extensions;

/// <summary>
/// The XML extension's context menu actions in the running program, run as the configurator runs them on /syncer
/// (a <c>contextmenu:&lt;guid&gt;</c> get on a node, then the wizard's values).
/// </summary>
[Collection(EngineCollection.Name)]
public class XmlExtensionTests
{
    // the node's record in the tree lists its context menu actions (own and inherited from /Nodes) with their guids
    private static async Task<string> ActionGuidAsync(WebSocket socket, long id, string displayName, long nodeId)
    {
        var record = await EngineHttpTests.RequestAsync(socket, id, new JObject { ["action"] = "get", ["datasource"] = new JObject { ["name"] = "Node", ["mode"] = "tree", ["objectid"] = nodeId } });
        return (string)((JArray)record["Data"]!["result"]!["data"]![0]!["actions"]!).Single(a => (string?)a["displayname"] == displayName)["guid"]!;
    }

    private static async Task<JObject> RunWizardAsync(WebSocket socket, long id, string action, long nodeId, JArray values)
    {
        var wizard = await EngineHttpTests.RequestAsync(socket, id + 1, new JObject
        {
            ["action"] = "get", ["datasource"] = new JObject { ["name"] = "Node", ["mode"] = "contextmenu:" + await ActionGuidAsync(socket, id, action, nodeId), ["objectid"] = nodeId },
        });
        var wizardId = (string?)wizard["Data"]?["result"]?["WizardId"] ?? throw new InvalidOperationException(wizard.ToString());
        return await EngineHttpTests.RequestAsync(socket, id + 2, new JObject { ["action"] = "wizard", ["wizardid"] = wizardId, ["cancel"] = false, ["values"] = values });
    }

    /// <summary>
    /// A subtree downloaded as XML (a node list with its values and attributes) and imported under another folder gives the
    /// same nodes; a document that is no node list is refused and creates nothing.
    /// </summary>
    [Fact]
    public async Task Subtree_DownloadedAsXml_IsImportedUnderAnotherFolder()
    {
        using var project = new RunningProject().Start();
        long plantId, copyId;
        var nodeService = CodabixPluginManager.ServiceProvider!.GetServices<ICodabixNodeService>().First();
        using (var lck = nodeService.EnterLock(CodabixNodeLockMode.Write))
        {
            var nodes = lck.FindNode("/Nodes")!;
            var plant = lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = nodes.Identifier, Name = "Plant", Type = CodabixNodeType.Folder });
            var temperature = lck.CreateNode(new CodabixNodeStructure
            {
                ParentIdentifier = plant.Identifier, Name = "Temperature", Type = CodabixNodeType.Value, ValueType = CodabixType.GetType(CodabixTypeCode.Double), Unit = "°C",
                MinValue = -20, Format = "0.0", ScalingFactor = 0.1,
            });
            var levels = lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = plant.Identifier, Name = "Levels", Type = CodabixNodeType.Value, ValueType = CodabixType.GetType(CodabixTypeCode.Int32, true) });
            lck.WriteNodeValues(new CodabixWriteNodeValueTuple(temperature, new CodabixNodeValue(21.5)), new CodabixWriteNodeValueTuple(levels, new CodabixNodeValue(new CodabixArray<int>(3, 4))));
            lck.UpdateNode(levels.Identifier, new CodabixNodeStructure { IsReadOnly = true });
            plantId = plant.Identifier.Local;
            copyId = lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = nodes.Identifier, Name = "Copy", Type = CodabixNodeType.Folder }).Identifier.Local;
        }

        using var socket = await project.ConnectAsync("syncer");
        await socket.ReceiveJsonAsync();

        var download = (JObject)(await RunWizardAsync(socket, 1, "Download as XML", plantId, new JArray(false, null)))["Data"]!["result"]!;
        Assert.Equal("Plant.xml", (string?)download["FileName"]);
        var document = (string)download["StringUtf8Content"]!;
        Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", document);
        Assert.Contains("<Nodes xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns=\"https://schemas.lorvirix.de/codabix/2018/nodes\">", document);

        // a file upload's value as /syncer gives it: [file name, base64 content]
        static JArray Upload(string text) => new JArray("Plant.xml", Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(text)));
        var imported = await RunWizardAsync(socket, 4, "Import from XML", copyId, new JArray(Upload(document), false));
        Assert.Equal("VoidResult", (string?)imported["Data"]!["result"]!["Type"]);
        // overwritten, the read-only node takes the file's value
        var overwritten = await RunWizardAsync(socket, 7, "Import from XML", copyId, new JArray(Upload(document.Replace(",3,4", ",5,6")), true));
        Assert.Equal("VoidResult", (string?)overwritten["Data"]!["result"]!["Type"]);

        var refused = await RunWizardAsync(socket, 10, "Import from XML", copyId, new JArray(Upload("<Plant/>"), false));
        Assert.Contains("no node list", (string?)refused["Error"]);

        using (var lck = nodeService.EnterLock())
        {
            var copy = lck.FindNode("/Nodes/Copy/Plant/Temperature")!;
            Assert.Equal<(string?, double?, string?, double?)>(("°C", -20.0, "0.0", 0.1), (copy.Unit, copy.MinValue, copy.Format, copy.ScalingFactor));
            Assert.Equal(21.5, copy.Value!.Value);
            var levels = lck.FindNode("/Nodes/Copy/Plant/Levels")!;
            Assert.Equal(new[] { 5, 6 }, ((ICodabixArray)levels.Value!.Value!).Cast<int>());
            Assert.True(levels.IsReadOnly);
            Assert.Single(lck.FindNode("/Nodes/Copy")!.RealChildren);
        }
    }
}
