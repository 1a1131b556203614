using System.Net.WebSockets;
using Codabix.Tests.Http;
using Newtonsoft.Json.Linq;

namespace Codabix.Tests.WebService;

/// <summary>
/// The "WebService Client Device" of the running program, configured through the configurator protocol (/syncer).
/// </summary>
[Collection(EngineCollection.Name)]
public class WebServiceClientTests
{
    private const string Channels = "/Nodes/Devices/WebService Client Device/Channels";
    private long requestId;

    private async Task<JObject> RequestAsync(WebSocket socket, JObject request)
    {
        var id = ++this.requestId;
        request["ObjectId"] = id;
        await socket.SendJsonAsync(request);
        while (true)
        {
            var message = await socket.ReceiveJsonAsync();
            if ((string?)message["Type"] == "AppendToMessageTable" && (long)message["ObjectId"]! == id)
                return message;
        }
    }

    private static void Ok(JObject answer) => Assert.True(answer["Error"] == null, (string?)answer["Error"]);

    private static ICodabixNode Find(string path)
    {
        using var lck = Codabix.Plugin.CodabixPluginManager.ServiceProvider!.GetServices<ICodabixNodeService>().First().EnterLock();
        return lck.FindNode(path) ?? throw new KeyNotFoundException(path);
    }

    /// <summary>
    /// A node added under the device's Channels becomes a channel with its settings, methods and status, and the channel
    /// (with its Methods collection) is found again after a restart without the plugin failing to start.
    /// </summary>
    [Fact]
    public async Task ChannelAddedInTheTree_IsAWholeChannel_AfterARestartToo()
    {
        using var project = new RunningProject().Start();
        using (var socket = await project.ConnectAsync("syncer"))
        {
            await socket.ReceiveJsonAsync();
            var parent = Find(Channels).Identifier.Local;
            Ok(await this.RequestAsync(socket, new JObject { ["action"] = "save", ["datasource"] = new JObject { ["name"] = "Node", ["mode"] = "treeadd", ["parentid"] = parent },
                ["data"] = new JObject { ["name"] = "Calc", ["nodeType"] = "folder", ["parentid"] = parent } }));

            var channel = Assert.Single(Find(Channels).Children);
            Assert.Equal(new[] { "Browse", "Control", "Description", "Methods", "Name", "Settings", "Status" }, channel.Children.Select(n => n.Name).Order());
        }

        project.Stop();
        project.Start();
        var restarted = Assert.Single(Find(Channels).Children);
        Assert.Single(restarted.Children, n => n.Name == "Methods");
        using var log = new StreamReader(new FileStream(Path.Combine(project.Directory, "logs", "service"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        Assert.DoesNotContain("Failed to post initialize plugin \"Codabix.WebServiceClientDevicePlugin", await log.ReadToEndAsync());
    }
}
