using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Codabix.Plugin;
using Codabix.Tests.Engine;

namespace Codabix.Tests.Rest;

/// <summary>
/// The program (HostConsole.Run) on a new project in a temp directory, with the REST interface plugin loaded from
/// &lt;install&gt;/plugins/Codabix.RestInterfacePlugin/. It is started, stopped and started again: the restarted engine
/// must find the nodes of the REST interface it created on the first start. Dispose stops it and deletes the directory.
/// </summary>
public sealed class RunningRestProgram : IDisposable
{
    private readonly string directory = Directory.CreateTempSubdirectory("codabix-rest-").FullName;
    private CancellationTokenSource? stop;
    private Task<int>? run;

    public RunningRestProgram()
    {
        int port = ProjectHost.WriteLoopbackProjectFile(this.directory);
        this.Client = new HttpClient { BaseAddress = new Uri($"http://127.0.0.1:{port}"), Timeout = TimeSpan.FromSeconds(30) };

        try
        {
            this.Start();
            this.Stop();
            this.Start();
            this.AdminToken = this.AuthenticateAsync("admin", "admin").GetAwaiter().GetResult();
        }
        catch
        {
            this.Dispose();
            throw;
        }
    }

    public HttpClient Client { get; }

    public string AdminToken { get; } = null!;

    public ICodabixUserService UserService => CodabixPluginManager.ServiceProvider!.GetServices<ICodabixUserService>().First();

    private void Start()
    {
        this.stop = new CancellationTokenSource();
        var stopToken = this.stop.Token;
        this.run = Task.Run(() => HostConsole.Run(new[] { "--project-directory=" + this.directory }, stopToken));

        // the REST interface answers once the engine has started it (before that /api/Users is no route of anyone)
        for (var i = 0; i < 600 && !this.run.IsCompleted; i++)
        {
            try
            {
                if (this.Client.GetAsync("/api/Users").GetAwaiter().GetResult().StatusCode == HttpStatusCode.Unauthorized)
                    return;
            }
            catch (HttpRequestException)
            {
            }

            Thread.Sleep(100);
        }

        throw new InvalidOperationException("The REST interface did not answer (the program " + (this.run.IsCompleted ? "ended)." : "runs)."));
    }

    private void Stop()
    {
        if (this.run is not { } run)
            return;

        this.run = null;
        this.stop!.Cancel();
        Assert.Equal(0, run.WaitAsync(TimeSpan.FromSeconds(60)).GetAwaiter().GetResult());
    }

    /// <summary>Authenticates at /api/Users/authenticate: the token.</summary>
    public async Task<string> AuthenticateAsync(string username, string password)
    {
        using var response = await this.Client.PostAsJsonAsync("/api/Users/authenticate", new { username, password });
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return (string)JsonNode.Parse(await response.Content.ReadAsStringAsync())!["token"]!;
    }

    /// <summary>Sends a request (with a JSON body unless <paramref name="body"/> is null): the status code and the parsed answer.</summary>
    public async Task<(HttpStatusCode Status, JsonNode? Answer)> SendAsync(HttpMethod method, string path, object? body = null, string? token = null)
    {
        using var request = new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token ?? this.AdminToken);
        using var response = await this.Client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        return (response.StatusCode, text.Length == 0 ? null : JsonNode.Parse(text));
    }

    public void Dispose()
    {
        try
        {
            this.Stop();
        }
        finally
        {
            this.Client.Dispose();
            Directory.Delete(this.directory, true);
        }
    }
}

/// <summary>
/// The REST interface (/api/Nodes, /api/Users, /api/openapi.json) of the running program.
/// </summary>
[Collection(EngineCollection.Name)]
public class RestInterfaceTests : IClassFixture<RunningRestProgram>
{
    private readonly RunningRestProgram program;

    public RestInterfaceTests(RunningRestProgram program)
    {
        this.program = program;
    }

    private Task<(HttpStatusCode Status, JsonNode? Answer)> SendAsync(HttpMethod method, string path, object? body = null, string? token = null) =>
        this.program.SendAsync(method, path, body, token);

    private async Task<string> CreateAsync(object node)
    {
        var (status, answer) = await this.SendAsync(HttpMethod.Post, "/api/Nodes", node);
        Assert.Equal(HttpStatusCode.Created, status);
        return (string)answer!["id"]!;
    }

    /// <summary>
    /// A token for the admin (the engine's seeded password), none for a wrong password; the node routes need the
    /// token; the rest of /api (the engine's own /api/) is not the REST interface's.
    /// </summary>
    [Fact]
    public async Task Authenticate_GivesATokenTheNodeRoutesNeed()
    {
        using (var refused = await this.program.Client.PostAsJsonAsync("/api/Users/authenticate", new { username = "admin", password = "wrong" }))
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);

        using (var anonymous = await this.program.Client.GetAsync("/api/Nodes/1"))
            Assert.Equal(HttpStatusCode.Unauthorized, anonymous.StatusCode);

        var (status, root) = await this.SendAsync(HttpMethod.Get, "/api/Nodes/1");
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("/Nodes", (string)root!["nodePath"]!);

        Assert.Equal(HttpStatusCode.NotFound, (await this.SendAsync(HttpMethod.Get, "/api/Nodes/no/such/route")).Status);
        using (var engineApi = await this.program.Client.GetAsync("/api/"))
            Assert.Equal(HttpStatusCode.OK, engineApi.StatusCode);
    }

    /// <summary>
    /// Create (201 with its location), read (all or some properties), update, find by path and by name, link,
    /// delete the children (under a lock the deletion of each child takes anew) and delete a node.
    /// </summary>
    [Fact]
    public async Task Nodes_CreateReadUpdateFindLinkDelete()
    {
        var (created, answer) = await this.SendAsync(HttpMethod.Post, "/api/Nodes", new { type = "folder", name = "Plant", parentId = "1" });
        Assert.Equal(HttpStatusCode.Created, created);
        var folder = (string)answer!["id"]!;
        var pump = await this.CreateAsync(new { type = "value", name = "Pump", parentId = folder, valueType = new { type = "double" }, unit = "bar" });
        var target = await this.CreateAsync(new { type = "folder", name = "Target", parentId = folder });

        var (_, node) = await this.SendAsync(HttpMethod.Get, "/api/Nodes/" + pump);
        Assert.Equal(("/Nodes/Plant/Pump", "value", "double", "bar"),
            ((string)node!["nodePath"]!, (string)node["type"]!, (string)node["valueType"]!["type"]!, (string)node["unit"]!));
        (_, node) = await this.SendAsync(HttpMethod.Get, $"/api/Nodes/{pump}?properties=name,unit");
        Assert.Null(node!["nodePath"]);
        Assert.Equal("Pump", (string)node["name"]!);

        Assert.Equal(HttpStatusCode.NoContent, (await this.SendAsync(HttpMethod.Patch, "/api/Nodes/" + pump,
            new { type = "value", valueType = new { type = "double" }, displayName = "Feed pump", unit = "kPa" })).Status);
        (_, node) = await this.SendAsync(HttpMethod.Get, "/api/Nodes/find?path=Plant/Pump&baseNode=1");
        Assert.Equal((pump, "Feed pump", "kPa"), ((string)node!["id"]!, (string)node["displayName"]!, (string)node["unit"]!));
        var (_, found) = await this.SendAsync(HttpMethod.Get, $"/api/Nodes/find/many?name=pUm&partMatch=true&ignoreCase=true&count=10&baseNode={folder}");
        Assert.Equal(pump, (string)found!["result"]!["nodes"]!.AsArray().Single()!["id"]!);
        Assert.Equal(HttpStatusCode.NotFound, (await this.SendAsync(HttpMethod.Get, "/api/Nodes/find?path=Plant/Missing")).Status);

        Assert.Equal(HttpStatusCode.NoContent, (await this.SendAsync(HttpMethod.Patch, $"/api/Nodes/{pump}/link/{target}")).Status);
        (_, node) = await this.SendAsync(HttpMethod.Get, "/api/Nodes/" + pump);
        Assert.Equal(target, (string)node!["linkDestination"]!);

        Assert.Equal(HttpStatusCode.NoContent, (await this.SendAsync(HttpMethod.Delete, $"/api/Nodes/{folder}/children")).Status);
        var (_, children) = await this.SendAsync(HttpMethod.Get, $"/api/Nodes/{folder}/children");
        Assert.Empty(children!["result"]!["nodes"]!.AsArray());
        Assert.Equal(HttpStatusCode.NoContent, (await this.SendAsync(HttpMethod.Delete, "/api/Nodes/" + folder)).Status);
        Assert.Equal(HttpStatusCode.NotFound, (await this.SendAsync(HttpMethod.Get, "/api/Nodes/" + folder)).Status);
    }

    /// <summary>
    /// A written value is the node's value, with its timestamp, and both written values are in its history.
    /// </summary>
    [Fact]
    public async Task Value_WriteReadAndHistory()
    {
        var node = await this.CreateAsync(new { type = "value", name = "Level", parentId = "1", valueType = new { type = "double" }, historyOptions = "active" });

        var (status, written) = await this.SendAsync(HttpMethod.Post, $"/api/Nodes/{node}/value", new { value = 1.5, timestamp = "2025-01-01T00:00:00Z" });
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal("good", (string)written!["statusCode"]!);
        Assert.Equal(HttpStatusCode.OK, (await this.SendAsync(HttpMethod.Post, $"/api/Nodes/{node}/value", new { value = 2.5 })).Status);

        var (_, value) = await this.SendAsync(HttpMethod.Get, $"/api/Nodes/{node}/value");
        Assert.Equal(2.5, (double)value!["value"]!);

        // history values are written in the background
        JsonArray? history = null;
        for (var i = 0; i < 50 && history?.Count != 2; i++, await Task.Delay(100))
            history = (await this.SendAsync(HttpMethod.Get, $"/api/Nodes/{node}/value/history?start=2024-01-01T00:00:00Z&end=2100-01-01T00:00:00Z")).Answer!["result"]!["values"]!.AsArray();
        Assert.Equal(new[] { 1.5, 2.5 }, history!.Select(v => (double)v!["value"]!).Order());
        Assert.Contains(history!, v => (string)v!["timestamp"]! == "2025-01-01T00:00:00Z");

        // without a time range there is nothing to read
        Assert.Equal(HttpStatusCode.BadRequest, (await this.SendAsync(HttpMethod.Get, $"/api/Nodes/{node}/value/history?start=2024-01-01T00:00:00Z")).Status);
    }

    /// <summary>
    /// A batch with one unknown node: 207 with the result of the good item and the error of the bad one when each item
    /// stands alone; 400 and nothing done when the batch is one transaction (the default).
    /// </summary>
    [Fact]
    public async Task Batch_WithOneBadItem()
    {
        var (status, answer) = await this.SendAsync(HttpMethod.Post, "/api/Nodes/batch", new
        {
            isSingleTransaction = false,
            commands = new[] { new { node = new { type = "folder", name = "Alone", parentId = "1" } }, new { node = new { type = "folder", name = "Lost", parentId = "999999" } } },
        });
        Assert.Equal((HttpStatusCode)207, status);
        var id = (string)answer!["results"]!.AsArray().Single()!["id"]!;
        Assert.Equal(404, (int)answer["errors"]!.AsArray().Single()!["status"]!);
        Assert.Equal(HttpStatusCode.OK, (await this.SendAsync(HttpMethod.Get, "/api/Nodes/" + id)).Status);

        (status, _) = await this.SendAsync(HttpMethod.Post, "/api/Nodes/batch", new
        {
            commands = new[] { new { node = new { type = "folder", name = "Together", parentId = "1" } }, new { node = new { type = "folder", name = "Lost", parentId = "999999" } } },
        });
        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Equal(HttpStatusCode.NotFound, (await this.SendAsync(HttpMethod.Get, "/api/Nodes/find?path=Together&baseNode=1")).Status);

        (status, answer) = await this.SendAsync(HttpMethod.Get, $"/api/Nodes/batch?nodes={id},999999&properties=name");
        Assert.Equal((HttpStatusCode)207, status);
        Assert.Single(answer!["results"]!.AsArray());
    }

    /// <summary>
    /// A user who is not the admin sees only itself under /api/Users and may not read another user; the admin sees all.
    /// </summary>
    [Fact]
    public async Task Users_ANonAdminSeesOnlyItself()
    {
        var id = this.program.UserService.CreateUser(new CodabixUserStructure { FirstName = "Ada", LastName = "Lovelace", LoginName = "ada", LoginPassword = "engine-1" });
        var token = await this.program.AuthenticateAsync("ada", "engine-1");

        var (status, users) = await this.SendAsync(HttpMethod.Get, "/api/Users", token: token);
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(id, (long)users!.AsArray().Single()!["id"]!);
        Assert.Equal(HttpStatusCode.OK, (await this.SendAsync(HttpMethod.Get, $"/api/Users/{id}", token: token)).Status);
        Assert.Equal(HttpStatusCode.Forbidden, (await this.SendAsync(HttpMethod.Get, "/api/Users/1", token: token)).Status);

        (_, users) = await this.SendAsync(HttpMethod.Get, "/api/Users");
        Assert.Contains(users!.AsArray(), user => (string?)user!["loginName"] == "admin");
        Assert.Contains(users!.AsArray(), user => (long)user!["id"]! == id);
    }

    /// <summary>
    /// A user of a ReadWrite group granted on a folder creates below it; the folders above it (which it may browse) it may
    /// not create in or delete. A link below the folder back to it does not keep the user's access from being found.
    /// </summary>
    [Fact]
    public async Task Users_AGroupWritesOnlyBelowItsFolder()
    {
        var hall = await this.CreateAsync(new { type = "folder", name = "Hall", parentId = "1" });
        var line = await this.CreateAsync(new { type = "folder", name = "Line", parentId = hall });
        var back = await this.CreateAsync(new { type = "folder", name = "Back", parentId = line });
        Assert.Equal(HttpStatusCode.NoContent, (await this.SendAsync(HttpMethod.Patch, $"/api/Nodes/{back}/link/{line}")).Status);

        var users = this.program.UserService;
        var id = users.CreateUser(new CodabixUserStructure { FirstName = "Grace", LastName = "Hopper", LoginName = "grace", LoginPassword = "engine-2" });
        var group = users.CreateUserGroup(new CodabixUserGroupStructure { Name = "Line crew", AccessType = CodabixUserGroupAccessType.ReadWrite });
        users.AddNodeUserGroup(new[] { (group, long.Parse(line)) });
        users.AddUserUserGroup(new[] { (group, id) });
        var token = await this.program.AuthenticateAsync("grace", "engine-2");

        // the folders reach the database (where the user's groups are read with their nodes) in the background
        var created = HttpStatusCode.Forbidden;
        for (var i = 0; i < 50 && created != HttpStatusCode.Created; i++, await Task.Delay(100))
            created = (await this.SendAsync(HttpMethod.Post, "/api/Nodes", new { type = "folder", name = "Cell", parentId = line }, token)).Status;
        Assert.Equal(HttpStatusCode.Created, created);
        Assert.Equal(HttpStatusCode.OK, (await this.SendAsync(HttpMethod.Get, "/api/Nodes/" + hall, token: token)).Status);
        Assert.Equal(HttpStatusCode.Forbidden, (await this.SendAsync(HttpMethod.Post, "/api/Nodes", new { type = "folder", name = "Cell", parentId = hall }, token)).Status);
        Assert.Equal(HttpStatusCode.Forbidden, (await this.SendAsync(HttpMethod.Delete, "/api/Nodes/" + hall, token: token)).Status);
    }

    /// <summary>
    /// The OpenAPI document (no token needed) lists the routes; its node type is the one the API reads and writes.
    /// </summary>
    [Fact]
    public async Task OpenApi_ListsTheRoutes()
    {
        var document = JsonNode.Parse(await this.program.Client.GetStringAsync("/api/openapi.json"))!;

        var paths = document["paths"]!.AsObject();
        foreach (var (path, verbs) in new[]
        {
            ("/api/Nodes", "post"), ("/api/Nodes/{id}", "get,patch,delete"), ("/api/Nodes/{id}/children", "get,delete"),
            ("/api/Nodes/{id}/link/{destinationId}", "patch"), ("/api/Nodes/find", "get"), ("/api/Nodes/find/many", "get"),
            ("/api/Nodes/batch", "get,post,patch,delete"), ("/api/Nodes/batch/link", "patch"), ("/api/Nodes/{id}/value", "get,post"),
            ("/api/Nodes/batch/value", "get,post"), ("/api/Nodes/{id}/value/history", "get"), ("/api/Nodes/batch/value/history", "get"),
            ("/api/Users/authenticate", "post"), ("/api/Users", "get"), ("/api/Users/{id}", "get"),
        })
        {
            Assert.True(paths.ContainsKey(path), path);
            Assert.Equal(verbs.Split(',').Order(), paths[path]!.AsObject().Select(verb => verb.Key).Order());
        }

        Assert.Equal(new[] { "array", "type" }, document["components"]!["schemas"]!["CodabixType"]!["properties"]!.AsObject().Select(p => p.Key).Order());
    }
}
