using Codabix.Tests.Http;
using Newtonsoft.Json.Linq;

namespace Codabix.Tests.Exchange;

/// <summary>
/// The XML Exchange plugin in the running program, configured through the engine's JSON API as a user configures it in the
/// node tree: the module and a channel ("Documents/Doc1") activated through their Control/IsActive nodes, a variable with
/// the path of an element of the channel's XML file.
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
}
