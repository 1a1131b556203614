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
    private static Guid ActionGuid(string displayName)
    {
        var nodeService = CodabixPluginManager.ServiceProvider!.GetServices<ICodabixNodeService>().First();
        using var lck = nodeService.EnterLock(CodabixNodeLockMode.ReadWrite);
        var actions = CodabixNodeConfigurationExtensions.GetContextMenuActions(nodeService, new (ICodabixNode, Func<Codabix.NodeConfiguration.ContextMenu.CodabixContextMenuAction, bool>)[] { (lck.FindNode("/Nodes")!, _ => true) });
        return actions.Single(a => a.DisplayName == displayName).Guid;
    }

    private static async Task<JObject> RunWizardAsync(WebSocket socket, long id, string action, long nodeId, JArray values)
    {
        var wizard = await EngineHttpTests.RequestAsync(socket, id, new JObject
        {
            ["action"] = "get", ["datasource"] = new JObject { ["name"] = "Node", ["mode"] = "contextmenu:" + ActionGuid(action), ["objectid"] = nodeId },
        });
        var wizardId = (string?)wizard["Data"]?["result"]?["WizardId"] ?? throw new InvalidOperationException(wizard.ToString());
        return await EngineHttpTests.RequestAsync(socket, id + 1, new JObject { ["action"] = "wizard", ["wizardid"] = wizardId, ["cancel"] = false, ["values"] = values });
    }

    /// <summary>
    /// A subtree downloaded as XML (a node list with its values) and imported under another folder gives the same nodes;
    /// a document that is no node list is refused and creates nothing.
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
            });
            lck.WriteNodeValues(new CodabixWriteNodeValueTuple(temperature, new CodabixNodeValue(21.5)));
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

        var imported = await RunWizardAsync(socket, 3, "Import from XML", copyId, new JArray(document, false));
        Assert.Equal("VoidResult", (string?)imported["Data"]!["result"]!["Type"]);

        var refused = await RunWizardAsync(socket, 5, "Import from XML", copyId, new JArray("<Plant/>", false));
        Assert.Contains("no node list", (string?)refused["Error"]);

        using (var lck = nodeService.EnterLock())
        {
            var copy = lck.FindNode("/Nodes/Copy/Plant/Temperature")!;
            Assert.Equal("°C", copy.Unit);
            Assert.Equal(21.5, copy.Value!.Value);
            Assert.Single(lck.FindNode("/Nodes/Copy")!.RealChildren);
        }
    }
}
