using System.Net;
using System.Net.WebSockets;
using Codabix.BackupAndRestore;
using Codabix.Engine.Backup;
using Codabix.Host.Host;
using Codabix.HttpHandler;
using Codabix.Tests.Engine;
using Newtonsoft.Json.Linq;

namespace Codabix.Tests.Http;

/// <summary>
/// The engine's own HTTP jobs against the running program: the /api JSON interface (POST and WebSocket), the /syncer
/// configuration WebSocket and backup form, plugin routes and middlewares, backup and restore.
/// </summary>
[Collection(EngineCollection.Name)]
public class EngineHttpTests
{
    // the administrator of a new project (login "admin", password "admin"; the JSON interface also wants "AdminLogin")
    private static readonly JObject AdminLogin = new() { ["UserName"] = "admin", ["UserLogin"] = "admin", ["AdminLogin"] = "1234" };

    private static JObject Request(JObject login, string operation, JToken items)
    {
        var request = (JObject)login.DeepClone();
        request[operation] = items;
        return request;
    }

    [Fact]
    public async Task JsonInterface_CreatesWritesAndReadsANode_ByPostAndOverItsWebSocket()
    {
        using var project = new RunningProject().Start();

        var (status, answer) = await project.PostJsonAsync(Request(AdminLogin, "create",
            new JObject { ["WithPath"] = "/Nodes", ["Path"] = "Temperature", ["nodeType"] = "VALUE", ["valueType"] = "DOUBLE", ["history"] = true }));
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.Equal(0, (int)answer["create"]!["status"]!["code"]!);

        // two values of one request go into the history; "limit" reads them back, the newest is the current value
        (_, answer) = await project.PostJsonAsync(Request(AdminLogin, "write", new JArray(
            new JObject { ["Path"] = "/Nodes/Temperature", ["Value"] = 21.5, ["TimeStamp"] = 1_700_000_000_000 },
            new JObject { ["Path"] = "/Nodes/Temperature", ["Value"] = 22.5, ["TimeStamp"] = 1_700_000_001_000 })));
        Assert.Equal(0, (int)answer["write"]!["status"]!["code"]!);

        // the history is written in the background
        JToken node;
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        do
        {
            (_, answer) = await project.PostJsonAsync(Request(AdminLogin, "read", new JObject { ["Path"] = "/Nodes/Temperature", ["limit"] = 10 }));
            node = answer["read"]!["nodes"]![0]!;
        }
        while (node["values"]!.Count() < 2 && stopwatch.Elapsed < TimeSpan.FromSeconds(10));

        Assert.Equal("VALUE", (string?)node["nodeType"]);
        Assert.Equal("DOUBLE", (string?)node["valueType"]);
        Assert.Equal(new[] { 21.5, 22.5 }, node["values"]!.Select(v => (double)v["Value"]!));
        Assert.Equal(1_700_000_001_000, (long)node["values"]![1]!["TimeStamp"]!);

        // browse with a depth: the children at the limit are counted, not listed
        (_, answer) = await project.PostJsonAsync(Request(AdminLogin, "browse", new JObject { ["Path"] = "/Nodes", ["depth"] = 1 }));
        var temperature = answer["browse"]!["nodes"]![0]!["nodes"]!.Single(n => (string?)n["Path"] == "Nodes/Temperature");
        Assert.Equal(0, (int)temperature["nodes"]!);

        // the WebSocket protocol: a request waits for a login; ping and logout have no answer
        using var socket = await project.ConnectAsync("api/service");
        var read = new JObject { ["type"] = "request", ["data"] = new JObject { ["readvalues"] = new JObject { ["Path"] = "/Nodes/Temperature" } } };
        await socket.SendJsonAsync(read);
        Assert.Equal("No security token is specified", (string?)(await socket.ReceiveJsonAsync())["error"]);

        var login = (JObject)AdminLogin.DeepClone();
        login["type"] = "login";
        await socket.SendJsonAsync(login);
        Assert.True((bool)(await socket.ReceiveJsonAsync())["result"]!);

        await socket.SendJsonAsync(new JObject { ["type"] = "ping" });
        await socket.SendJsonAsync(read);
        answer = await socket.ReceiveJsonAsync();
        Assert.Equal(1, (long)answer["requestId"]!);
        Assert.Equal(22.5, (double)answer["data"]!["readvalues"]!["nodes"]![0]!["values"]![0]!["Value"]!);

        await socket.SendJsonAsync(new JObject { ["type"] = "logout" });
        await socket.SendJsonAsync(read);
        Assert.Equal("No security token is specified", (string?)(await socket.ReceiveJsonAsync())["error"]);
        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
    }

    [Fact]
    public async Task NodeValue_IsServedBySecurityToken_AndATokenLimitsARequestToItsNode()
    {
        using var project = new RunningProject().Start();
        await project.PostJsonAsync(Request(AdminLogin, "create", new JObject { ["WithPath"] = "/Nodes", ["Path"] = "Level", ["nodeType"] = "VALUE", ["valueType"] = "STRING[]" }));
        await project.PostJsonAsync(Request(AdminLogin, "write", new JObject { ["Path"] = "/Nodes/Level", ["Value"] = new JArray("low", "high") }));
        var (_, answer) = await project.PostJsonAsync(Request(AdminLogin, "browse", new JObject { ["Path"] = "/Nodes/Level" }));
        var id = (long)answer["browse"]!["nodes"]![0]!["id"]!;

        // the configurator shows the node's token
        using var socket = await project.ConnectAsync("syncer");
        await socket.ReceiveJsonAsync();
        var access = await RequestAsync(socket, 1, new JObject { ["action"] = "get", ["datasource"] = new JObject { ["name"] = "Node", ["mode"] = "access", ["objectid"] = id } });
        var token = (string)access["Data"]!["result"]!["data"]![0]!["tokenstr"]!;

        using (var response = await project.SendAsync(HttpMethod.Get, "api?token=" + Uri.EscapeDataString(token)))
            Assert.Equal("[ 'low';'high' ]", await response.Content.ReadAsStringAsync());

        // with the token, paths are relative to the node; an absolute path is refused
        (_, answer) = await project.PostJsonAsync(new JObject { ["SecurityToken"] = token, ["write"] = new JObject { ["Value"] = new JArray("high") },
            ["readvalues"] = new JArray(new JObject(), new JObject { ["Path"] = "/Nodes" }) });
        Assert.Equal(0, (int)answer["write"]!["status"]!["code"]!);
        Assert.Equal("high", (string?)answer["readvalues"]!["nodes"]![0]!["values"]![0]!["Value"]![0]);
        Assert.Equal("An absolute path is not allowed when using a security token", (string?)answer["readvalues"]!["nodes"]![1]!["status"]!["message"]);
    }

    [Fact]
    public async Task ConfigurationSession_ListsTheNodeTree_AndCreatesAndEditsAUser()
    {
        using var project = new RunningProject().Start();
        using var socket = await project.ConnectAsync("syncer");
        Assert.Equal("Session", (string?)(await socket.ReceiveJsonAsync())["Type"]);

        var tree = await RequestAsync(socket, 1, new JObject { ["action"] = "get", ["datasource"] = new JObject { ["name"] = "Node", ["mode"] = "tree" } });
        var records = tree["Data"]!["result"]!["data"]!;
        Assert.Contains(records, r => (string?)r["name"] == "Nodes" && r["parentid"]!.Type == JTokenType.Null);
        Assert.Contains(records, r => (string?)r["name"] == "System" && (long)r["parentid"]! == 1);

        // a node added in the tree and deleted again: the answer has the records of the deleted nodes
        var added = await RequestAsync(socket, 2, new JObject { ["action"] = "save", ["datasource"] = new JObject { ["name"] = "Node", ["mode"] = "treeadd", ["parentid"] = 1 },
            ["data"] = new JObject { ["name"] = "Line", ["nodeType"] = "folder", ["parentid"] = 1 } });
        var deleted = await RequestAsync(socket, 3, new JObject { ["action"] = "delete", ["datasource"] = new JObject { ["name"] = "Node" },
            ["data"] = new JObject { ["id"] = added["Data"]!["result"]!["id"] } });
        Assert.Equal("Line", (string?)deleted["Data"]!["result"]![0]!["name"]);

        var user = new JObject { ["firstname"] = "Ann", ["lastname"] = "Lee", ["loginname"] = "ann", ["loginpassword"] = "first" };
        var created = await RequestAsync(socket, 4, new JObject { ["action"] = "save", ["datasource"] = new JObject { ["name"] = "User", ["mode"] = "edit" }, ["data"] = user });
        var id = (long)created["Data"]!["result"]!["id"]!;

        user["id"] = id;
        user["firstname"] = "Anna";
        user["loginpassword"] = "second";
        await RequestAsync(socket, 5, new JObject { ["action"] = "save", ["datasource"] = new JObject { ["name"] = "User", ["mode"] = "edit", ["objectid"] = id }, ["data"] = user });

        var users = await RequestAsync(socket, 6, new JObject { ["action"] = "get", ["datasource"] = new JObject { ["name"] = "User" } });
        Assert.Equal("Anna", (string?)users["Data"]!["result"]!["data"]!.Single(u => (long)u["id"]! == id)["firstname"]);

        // the new password logs in (the user has no node access yet), the old one no more
        var (status, answer) = await project.PostJsonAsync(new JObject { ["UserName"] = "ann", ["UserLogin"] = "second", ["read"] = new JObject { ["Path"] = "/Nodes/System" } });
        Assert.Equal(HttpStatusCode.OK, status);
        Assert.StartsWith("You have no permission", (string?)answer["read"]!["nodes"]![0]!["status"]!["message"]);
        (status, answer) = await project.PostJsonAsync(new JObject { ["UserName"] = "ann", ["UserLogin"] = "first", ["read"] = new JObject { ["Path"] = "/Nodes" } });
        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Equal("Wrong login", (string?)answer["error"]);

        // an unknown operation is answered with an error under the request's id
        var error = await RequestAsync(socket, 7, new JObject { ["action"] = "nope" });
        Assert.Equal("Unknown action.", (string?)error["Error"]);
    }

    // a request that never ends holds the engine's node lock, so the project could not stop: the timeout fails the test instead
    [Fact(Timeout = 60_000)]
    public async Task JsonInterface_AnswersAUserWhoseFolderHasALinkBackToIt()
    {
        using var project = new RunningProject().Start();
        var services = Codabix.Plugin.CodabixPluginManager.ServiceProvider!;
        ICodabixNode area;
        using (var lck = services.GetServices<ICodabixNodeService>().First().EnterLock(CodabixNodeLockMode.Write))
        {
            area = lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = lck.FindNode("/Nodes")!.Identifier, Name = "Area", Type = CodabixNodeType.Folder });
            var back = lck.CreateNode(new CodabixNodeStructure { ParentIdentifier = area.Identifier, Name = "Back", Type = CodabixNodeType.Folder });
            lck.LinkNode(back.Identifier, area.Identifier);
        }

        var users = services.GetServices<ICodabixUserService>().First();
        var user = users.CreateUser(new CodabixUserStructure { FirstName = "Ann", LastName = "Lee", LoginName = "ann", LoginPassword = "reader" });
        var group = users.CreateUserGroup(new CodabixUserGroupStructure { Name = "Readers", AccessType = CodabixUserGroupAccessType.Read });
        users.AddNodeUserGroup(new[] { (group, area.Identifier.Local) });
        users.AddUserUserGroup(new[] { (group, user) });

        // the nodes reach the database (where the user's groups are read with their nodes) in the background; the user's
        // access follows the link below Area back to Area once
        var read = new JObject { ["UserName"] = "ann", ["UserLogin"] = "reader", ["read"] = new JObject { ["Path"] = "/Nodes/Area" } };
        JObject answer;
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        do
            (_, answer) = await project.PostJsonAsync(read).WaitAsync(TimeSpan.FromSeconds(10));
        while ((int)answer["read"]!["status"]!["code"]! != 0 && stopwatch.Elapsed < TimeSpan.FromSeconds(10));

        Assert.Equal(0, (int)answer["read"]!["status"]!["code"]!);
    }

    /// <summary>Sends a request of the configuration protocol and receives its answer (the runtime log is pushed in between).</summary>
    internal static async Task<JObject> RequestAsync(WebSocket socket, long id, JObject request)
    {
        request["ObjectId"] = id;
        await socket.SendJsonAsync(request);
        return await ReceiveAnswerAsync(socket, id);
    }

    private static async Task<JObject> ReceiveAnswerAsync(WebSocket socket, long id)
    {
        while (true)
        {
            var message = await socket.ReceiveJsonAsync();
            if ((string?)message["Type"] == "AppendToMessageTable" && (long)message["ObjectId"]! == id)
                return message;
        }
    }

    [Fact]
    public async Task RequestsWithoutAValidLogin_AreRefused()
    {
        using var project = new RunningProject().Start();
        var read = new JObject { ["read"] = new JObject { ["Path"] = "/Nodes" } };

        var (status, answer) = await project.PostJsonAsync(read);
        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Equal("No security token is specified", (string?)answer["error"]);

        // the administrator needs "AdminLogin" besides the password
        (status, answer) = await project.PostJsonAsync(Request(new JObject { ["UserName"] = "admin", ["UserLogin"] = "admin" }, "read", read["read"]!));
        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Equal("Wrong login", (string?)answer["error"]);

        (status, answer) = await project.PostJsonAsync(Request(new JObject { ["SecurityToken"] = "1:AAAA" }, "read", read["read"]!));
        Assert.Equal(HttpStatusCode.BadRequest, status);
        Assert.Equal("Security token is not valid", (string?)answer["error"]);

        using (var response = await project.SendAsync(HttpMethod.Get, "api?token=1%3AAAAA"))
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);

        // a backup download needs the CSRF token of a configuration session
        using (var response = await project.SendAsync(HttpMethod.Post, "syncer?action=backup",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["csrftoken"] = "wrong" })))
            Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
    }

    [Fact]
    public async Task Backup_IsCreatedPeekedAndRestoredIntoASecondProject()
    {
        string backupFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cbx");
        string projectName;
        try
        {
            using (var project = new RunningProject().Start())
            {
                projectName = Codabix.Configuration.CodabixProjectSettings.Instance.ProjectName;
                await project.PostJsonAsync(Request(AdminLogin, "create", new JArray(
                    new JObject { ["WithPath"] = "/Nodes", ["Path"] = "Pressure", ["nodeType"] = "VALUE", ["valueType"] = "INT" },
                    new JObject { ["WithPath"] = "/Nodes", ["Path"] = "Names", ["nodeType"] = "VALUE", ["valueType"] = "STRING[]" })));
                var (_, written) = await project.PostJsonAsync(Request(AdminLogin, "write", new JArray(
                    new JObject { ["Path"] = "/Nodes/Pressure", ["Value"] = 7 },
                    new JObject { ["Path"] = "/Nodes/Names", ["Value"] = new JArray("a", "b,c") })));
                Assert.Equal(0, (int)written["write"]!["status"]!["code"]!);

                await File.WriteAllBytesAsync(backupFile, await DownloadBackupAsync(project));
            }

            var peek = CodabixBackup.PeekBackup(backupFile);
            Assert.Equal(24, peek.DataIndex.CreationBackupVersion);
            Assert.True(peek.DataIndex.CreationScanOptions!.Value.HasFlag(CodabixBackupScanOptions.HistoryValues));
            Assert.False(peek.DataIndex.CreationScanOptions!.Value.HasFlag(CodabixBackupScanOptions.SecurityKeys));
            Assert.Equal(projectName, peek.ProjectSettings.ProjectName);

            // as the launcher restores: into another project directory, with the backup's settings
            using var second = new RunningProject();
            var settings = peek.ProjectSettings;
            ProjectHost.SetFreeLoopbackPort(settings);
            CodabixHost.RestoreBackupAndSetAdminPassword(backupFile, CodabixBackupScanOptions.Default, (second.Directory, settings));

            // the values come back from the restored database (an array's items with the separator in them too)
            second.Start();
            var (_, answer) = await second.PostJsonAsync(Request(AdminLogin, "readvalues", new JArray(new JObject { ["Path"] = "/Nodes/Pressure" }, new JObject { ["Path"] = "/Nodes/Names" })));
            Assert.Equal(7, (int)answer["readvalues"]!["nodes"]![0]!["values"]![0]!["Value"]!);
            Assert.Equal(new[] { "a", "b,c" }, answer["readvalues"]!["nodes"]![1]!["values"]![0]!["Value"]!.Select(v => (string)v!));
        }
        finally
        {
            File.Delete(backupFile);
        }
    }

    [Fact]
    public async Task RoutesAndMiddlewaresOfPlugins_AreReached_AndOtherPathsFallThroughToTheStaticFiles()
    {
        using var project = new RunningProject().Start();
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(project.Directory, "webfiles")).FullName, "page.txt"), "static");

        // the service as plugins get it from their host
        var service = Codabix.Plugin.CodabixPluginManager.ServiceProvider!.GetServices<ICodabixRequestHandlerService>().Single();
        Assert.Equal("/api/", service.HttpRoutePrefix);
        var listener = new TextRoute("orders", "listener");
        var manager = new TextRoute("orders", "manager");
        var raw = new TextRoute("/raw/page", "raw");
        var middleware = new RecordingMiddleware();
        service.RegisterHttpRoute(listener, CodabixHttpRouteType.Listener);
        service.RegisterHttpRoute(manager, CodabixHttpRouteType.Manager);
        service.RegisterHttpRoute(raw);
        service.RegisterHttpMiddlerware(middleware);

        Assert.Equal("listener orders", await GetTextAsync(project, "api/listener/orders"));
        Assert.Equal("manager orders", await GetTextAsync(project, "api/manager/orders"));
        Assert.Equal("middleware /mw", await GetTextAsync(project, "mw"));
        Assert.Equal("raw /raw/page", await GetTextAsync(project, "raw/page"));
        Assert.Equal("static", await GetTextAsync(project, "page.txt"));
        Assert.Equal(new[] { "/mw", "/raw/page", "/page.txt" }, middleware.Paths);

        // no route of the name: the middlewares and the static files get the request
        using (var response = await project.SendAsync(HttpMethod.Get, "api/listener/nothing"))
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);

        service.UnregisterHttpRoute(listener, CodabixHttpRouteType.Listener);
        service.UnregisterHttpMiddleware(middleware);
        using (var response = await project.SendAsync(HttpMethod.Get, "api/listener/orders"))
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        using (var response = await project.SendAsync(HttpMethod.Get, "mw"))
            Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
        Assert.Equal(new[] { "/mw", "/raw/page", "/page.txt", "/api/listener/nothing" }, middleware.Paths);
    }

    private static async Task<string> GetTextAsync(RunningProject project, string path)
    {
        using var response = await project.SendAsync(HttpMethod.Get, path);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    private static async Task WriteTextAsync(ICodabixHttpResponse response, string text)
    {
        var bytes = System.Text.Encoding.UTF8.GetBytes(text);
        response.ContentType = "text/plain";
        response.ContentLength = bytes.Length;
        await response.Body.WriteAsync(bytes);
    }

    /// <summary>A route that answers the requests for one route path with its text and the path.</summary>
    private sealed class TextRoute(string routePath, string text) : CodabixHttpRoute
    {
        public override bool CanRoute(ICodabixHttpRouteContext context) => context.Request.RoutePath == routePath;

        public override Task RouteAsync(ICodabixHttpRouteContext context) => WriteTextAsync(context.Response, text + " " + context.Request.RoutePath);
    }

    /// <summary>A middleware that records the paths it sees, answers "/mw" and passes the other requests on.</summary>
    private sealed class RecordingMiddleware : ICodabixHttpMiddleware
    {
        public List<string> Paths { get; } = new();

        public Task Handle(ICodabixHttpContext context, Func<Task> next)
        {
            lock (this.Paths)
                this.Paths.Add(context.Request.Path);

            return context.Request.Path == "/mw" ? WriteTextAsync(context.Response, "middleware /mw") : next();
        }
    }

    /// <summary>Downloads a backup with the history values by the backup form of the configurator (the CSRF token comes with a session).</summary>
    private static async Task<byte[]> DownloadBackupAsync(RunningProject project)
    {
        string csrfToken;
        using (var socket = await project.ConnectAsync("syncer"))
            csrfToken = (string)(await socket.ReceiveJsonAsync())["CsrfToken"]!;

        using var response = await project.SendAsync(HttpMethod.Post, "syncer?action=backup",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["csrftoken"] = csrfToken, ["historyvalues"] = "1" }));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.EndsWith(".cbx", response.Content.Headers.ContentDisposition!.FileName!.Trim('"'));
        return await response.Content.ReadAsByteArrayAsync();
    }

    [Fact]
    public async Task ConfigurationSession_RestoresAnUploadedBackup_AndTheEngineStartsAgainOnIt()
    {
        using var project = new RunningProject().Start();
        var flow = new JObject { ["Path"] = "/Nodes/Flow" };
        await project.PostJsonAsync(Request(AdminLogin, "create", new JObject { ["WithPath"] = "/Nodes", ["Path"] = "Flow", ["nodeType"] = "VALUE", ["valueType"] = "INT" }));
        await project.PostJsonAsync(Request(AdminLogin, "write", new JObject { ["Path"] = "/Nodes/Flow", ["Value"] = 3 }));
        var backup = await DownloadBackupAsync(project);
        var (_, answer) = await project.PostJsonAsync(Request(AdminLogin, "delete", flow));
        Assert.Equal(0, (int)answer["delete"]!["status"]!["code"]!);

        // this client reads no more after the restore starts (it does not answer the server's close): the engine must not wait for it
        using var socket = await project.ConnectAsync("syncer");
        await socket.ReceiveJsonAsync();
        await socket.SendJsonAsync(new JObject { ["ObjectId"] = 1, ["action"] = "restore", ["first"] = true, ["last"] = true });
        await socket.SendAsync(backup, WebSocketMessageType.Binary, true, CancellationToken.None);
        var peek = await ReceiveAnswerAsync(socket, 1);
        Assert.True((bool)peek["Data"]!["backup"]!["historyvalues"]!);
        Assert.Equal(Codabix.Configuration.CodabixProjectSettings.Instance.ProjectName, (string?)peek["Data"]!["backup"]!["projectname"]);

        await socket.SendJsonAsync(new JObject { ["ObjectId"] = 2, ["action"] = "restore", ["start"] = true });
        try
        {
            await ReceiveAnswerAsync(socket, 2);
        }
        catch (WebSocketException)
        {
            // the stopping engine may close the session before its answer is read
        }

        // the engine stops, restores the project and starts again (meanwhile the web server answers 503)
        int? value = null;
        var stopwatch = System.Diagnostics.Stopwatch.StartNew();
        while (value is null && stopwatch.Elapsed < TimeSpan.FromSeconds(20))
        {
            await Task.Delay(200);
            using var response = await project.SendAsync(HttpMethod.Post, "api/service", new StringContent(Request(AdminLogin, "readvalues", flow).ToString()));
            if (response.StatusCode == HttpStatusCode.OK)
                value = (int?)JObject.Parse(await response.Content.ReadAsStringAsync())["readvalues"]!["nodes"]![0]!["values"]?.FirstOrDefault()?["Value"];
        }

        Assert.Equal(3, value);
    }
}
