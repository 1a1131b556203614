using System.Net;
using System.Text.Json;
using System.Threading.Channels;
using Codabix.Tests.Rest;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.SignalR;
using Microsoft.AspNetCore.SignalR.Client;

namespace Codabix.Tests.SignalR;

/// <summary>
/// The program with its plugins (the REST interface gives the token) once the SignalR interface has registered its hub.
/// </summary>
public sealed class RunningSignalRProgram : IDisposable
{
    public RunningSignalRProgram()
    {
        this.Program = new RunningRestProgram();
        for (var i = 0; i < 100; i++, Thread.Sleep(100))
        {
            using var answer = this.Program.Client.PostAsync("/api/signalr/negotiate?negotiateVersion=1", null).GetAwaiter().GetResult();
            if (answer.StatusCode == HttpStatusCode.Unauthorized)
                return;
        }
        this.Dispose();
        throw new InvalidOperationException("The SignalR interface did not answer.");
    }

    public RunningRestProgram Program { get; }

    /// <summary>A connection to /api/signalr, with the token in the Authorization header or in the access-token query parameter.</summary>
    public async Task<HubConnection> ConnectAsync(string? token, bool tokenInQuery = false)
    {
        var url = new Uri(this.Program.Client.BaseAddress!, "/api/signalr" + (tokenInQuery ? "?access_token=" + token : ""));
        var connection = new HubConnectionBuilder()
            .WithUrl(url, options =>
            {
                if (tokenInQuery)
                {
                    options.SkipNegotiation = true;
                    options.Transports = HttpTransportType.WebSockets;
                }
                else
                {
                    options.AccessTokenProvider = () => Task.FromResult(token);
                }
            })
            .Build();
        await connection.StartAsync();
        return connection;
    }

    public void Dispose() => this.Program.Dispose();
}

/// <summary>
/// The hub /api/signalr (NodesHub) of the SignalR interface in the running program, next to the REST interface.
/// </summary>
[Collection(EngineCollection.Name)]
public class SignalRInterfaceTests : IClassFixture<RunningSignalRProgram>
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(20);
    private readonly RunningSignalRProgram program;

    public SignalRInterfaceTests(RunningSignalRProgram program)
    {
        this.program = program;
    }

    private Task<HubConnection> ConnectAsync() => this.program.ConnectAsync(this.program.Program.AdminToken);

    private static async Task<string> CreateAsync(HubConnection hub, object node)
    {
        var created = await hub.InvokeAsync<JsonElement>("CreateNode", new { command = new { node } });
        Assert.True("success" == created.GetProperty("status").GetString(), created.ToString());
        return created.GetProperty("result").GetProperty("id").GetString()!;
    }

    private static async Task<T> NextAsync<T>(ChannelReader<T> reader, Func<T, bool> match)
    {
        using var timeout = new CancellationTokenSource(Timeout);
        while (true)
        {
            var item = await reader.ReadAsync(timeout.Token);
            if (match(item))
                return item;
        }
    }

    /// <summary>
    /// Without a token the hub refuses the connection; the token is taken from the Authorization header and from the
    /// access-token query parameter; the REST interface still answers its own routes beside the hub.
    /// </summary>
    [Fact]
    public async Task Connect_NeedsAToken()
    {
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => this.program.ConnectAsync(null));
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);

        foreach (var tokenInQuery in new[] { false, true })
        {
            await using var hub = await this.program.ConnectAsync(this.program.Program.AdminToken, tokenInQuery);
            var root = await hub.InvokeAsync<JsonElement>("ReadNode", new { command = new { id = "1" } });
            Assert.Equal("/Nodes", root.GetProperty("result").GetProperty("node").GetProperty("nodePath").GetString());
        }

        Assert.Equal(HttpStatusCode.OK, (await this.program.Program.SendAsync(HttpMethod.Get, "/api/Nodes/1")).Status);
    }

    /// <summary>
    /// Create a folder and a value node, write and read the value, find the node by path, delete the folder; an unknown
    /// node id is an error answer, not a broken connection.
    /// </summary>
    [Fact]
    public async Task Nodes_CreateWriteReadFindDelete()
    {
        await using var hub = await this.ConnectAsync();
        var folder = await CreateAsync(hub, new { type = "folder", name = "Hall", parentId = "1" });
        var level = await CreateAsync(hub, new { type = "value", name = "Level", parentId = folder, valueType = new { type = "double" } });

        var written = await hub.InvokeAsync<JsonElement>("WriteNodeValue", new { command = new { id = level, value = new { value = 4.5 } } });
        Assert.Equal("success", written.GetProperty("status").GetString());
        var value = await hub.InvokeAsync<JsonElement>("ReadNodeValue", new { command = new { id = level } });
        Assert.Equal(4.5, value.GetProperty("result").GetProperty("value").GetProperty("value").GetDouble());
        var found = await hub.InvokeAsync<JsonElement>("FindNode", new { path = "Hall/Level", baseNode = "1" });
        Assert.Equal(level, found.GetProperty("result").GetProperty("node").GetProperty("id").GetString());

        var deleted = await hub.InvokeAsync<JsonElement>("DeleteNode", new { command = new { id = folder } });
        Assert.Equal("success", deleted.GetProperty("status").GetString());
        var missing = await hub.InvokeAsync<JsonElement>("ReadNode", new { command = new { id = folder } });
        Assert.Equal("error", missing.GetProperty("status").GetString());
    }

    /// <summary>
    /// A value subscription streams the values of a DemoData node (through the engine subscription it creates) and the
    /// values written to a node; a property subscription streams a rename; a subscription of an unknown node is refused.
    /// </summary>
    [Fact]
    public async Task Subscribe_ValueAndPropertyChanges()
    {
        await using var hub = await this.ConnectAsync();
        var demo = (await hub.InvokeAsync<JsonElement>("ReadNode", new { command = new { id = "/device/demo/DemoDataContinuous/continuousDataInt" } }))
            .GetProperty("result").GetProperty("node").GetProperty("id").GetString()!;
        var pump = await CreateAsync(hub, new { type = "value", name = "Pump", parentId = "1", valueType = new { type = "int32" } });

        using var stop = new CancellationTokenSource();
        var values = await hub.StreamAsChannelAsync<JsonElement>("SubscribeValueChanges", new { nodes = new[] { demo, pump }, createSubscription = true, interval = 100 }, stop.Token);
        var properties = await hub.StreamAsChannelAsync<JsonElement>("SubscribePropertyChanges", new { nodes = new[] { pump } }, stop.Token);

        await NextAsync(values, e => e.GetProperty("node").GetString() == demo);
        await hub.InvokeAsync<JsonElement>("WriteNodeValue", new { command = new { id = pump, value = new { value = 7 } } });
        var written = await NextAsync(values, e => e.GetProperty("node").GetString() == pump);
        Assert.Equal(7, written.GetProperty("newValue").GetProperty("value").GetInt32());

        await hub.InvokeAsync<JsonElement>("UpdateNode", new { command = new { id = pump, node = new { type = "value", valueType = new { type = "int32" }, name = "Feed pump" } } });
        var renamed = await NextAsync(properties, e => e.GetProperty("property").GetString() == "name");
        Assert.Equal("Feed pump", renamed.GetProperty("newValue").GetString());
        stop.Cancel();

        var refused = await hub.StreamAsChannelAsync<JsonElement>("SubscribeValueChanges", new { nodes = new[] { "999999" } });
        var error = await Assert.ThrowsAsync<ChannelClosedException>(async () => await refused.ReadAsync().AsTask().WaitAsync(Timeout));
        Assert.Contains("'999999'", Assert.IsType<HubException>(error.InnerException).Message);
    }
}
