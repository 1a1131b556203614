using System.Net;
using System.Net.WebSockets;
using System.Text;
using Codabix.Configuration;
using Codabix.Tests.Engine;
using Newtonsoft.Json.Linq;

namespace Codabix.Tests.Http;

/// <summary>
/// The program running a project in a temp directory (see <see cref="ProjectHost"/>), with the HTTP clients the tests use.
/// </summary>
internal sealed class RunningProject : IDisposable
{
    private readonly HttpClient client = new();
    private readonly ProjectHost host = new();

    public string Directory => this.host.Directory;

    public Uri BaseUri { get; private set; } = null!;

    public RunningProject Start()
    {
        this.host.Start();
        var binding = CodabixProjectSettings.Instance.HttpBindingSettings.HttpBindings.Single();
        this.BaseUri = new Uri($"http://{binding.Hostname}:{binding.Port}/");
        return this;
    }

    public void Stop() => this.host.Stop();

    public Task<HttpResponseMessage> SendAsync(HttpMethod method, string path, HttpContent? content = null)
    {
        return this.client.SendAsync(new HttpRequestMessage(method, new Uri(this.BaseUri, path)) { Content = content });
    }

    /// <summary>POSTs a JSON request to /api/service: the status code and the JSON answer.</summary>
    public async Task<(HttpStatusCode Status, JObject Answer)> PostJsonAsync(JObject request)
    {
        using var response = await this.SendAsync(HttpMethod.Post, "api/service", new StringContent(request.ToString(), Encoding.UTF8, "application/json"));
        return (response.StatusCode, JObject.Parse(await response.Content.ReadAsStringAsync()));
    }

    public async Task<ClientWebSocket> ConnectAsync(string path)
    {
        var socket = new ClientWebSocket();
        await socket.ConnectAsync(new Uri($"ws://{this.BaseUri.Authority}/{path}"), CancellationToken.None);
        return socket;
    }

    public void Dispose()
    {
        this.client.Dispose();
        this.host.Dispose();
    }
}

internal static class WebSocketMessages
{
    public static Task SendJsonAsync(this WebSocket socket, JObject message)
    {
        return socket.SendAsync(Encoding.UTF8.GetBytes(message.ToString()), WebSocketMessageType.Text, true, CancellationToken.None);
    }

    /// <summary>Receives the next text message as JSON (or fails after 10 s).</summary>
    public static async Task<JObject> ReceiveJsonAsync(this WebSocket socket)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var message = new MemoryStream();
        var buffer = new byte[8192];
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer, timeout.Token);
            message.Write(buffer, 0, result.Count);
        }
        while (!result.EndOfMessage);

        Assert.Equal(WebSocketMessageType.Text, result.MessageType);
        return JObject.Parse(Encoding.UTF8.GetString(message.ToArray()));
    }
}
