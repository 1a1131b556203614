using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Text;
using Codabix.Configuration;
using Codabix.Engine;
using Codabix.Host.Host;
using Codabix.Host.Utils;
using Newtonsoft.Json.Linq;

namespace Codabix.Tests.Http;

/// <summary>
/// The program running a project in a temp directory, started as the console program does (HostConsole.RunServer):
/// licence, project settings (a new project gets new databases), web server and engine on the host runner's thread.
/// The web server listens on 127.0.0.1 at a free port. Dispose stops it and deletes the directory.
/// </summary>
internal sealed class RunningProject : IDisposable
{
    private readonly HttpClient client = new();
    private CodabixHostRunner? runner;
    private CodabixHost? host;

    public string Directory { get; } = System.IO.Directory.CreateTempSubdirectory("codabix-http-").FullName;

    public Uri BaseUri { get; private set; } = null!;

    public RunningProject Start()
    {
        CodabixEngine.InitializeLicense();
        var isNewProject = !File.Exists(CodabixProjectSettings.GetProjectSettingsFilePath(this.Directory));
        if (isNewProject)
        {
            HostUtils.LoadOrCreateNewProjectSettings(this.Directory, out var settings);
            SetFreeLoopbackPort(settings);
            CodabixProjectSettings.SaveToDirectory(this.Directory, settings);
        }

        CodabixProjectSettings.InitializeSingletonProjectSettings(this.Directory);
        var binding = CodabixProjectSettings.Instance.HttpBindingSettings.HttpBindings.Single();
        this.BaseUri = new Uri($"http://{binding.Hostname}:{binding.Port}/");

        var host = new CodabixHost();
        var runner = new CodabixHostRunner();
        runner.Start();
        try
        {
            runner.ScheduleAction(() =>
            {
                var bindingErrors = host.StartWebServer(new[] { (binding, true) });
                try
                {
                    host.StartEngine(isNewProject, false, bindingErrors, action => runner.ScheduleAction(action, false, true), null, null);
                }
                catch
                {
                    host.StopWebServer();
                    throw;
                }
            }).GetAwaiter().GetResult();
        }
        catch
        {
            runner.ScheduleAction(null, true);
            runner.Join();
            throw;
        }

        (this.host, this.runner) = (host, runner);
        return this;
    }

    public void Stop()
    {
        if (this.runner is not { } runner)
            return;

        var host = this.host!;
        (this.host, this.runner) = (null, null);
        runner.ScheduleAction(() =>
        {
            host.StopEngine(null, null);
            host.StopWebServer();
        }, true).GetAwaiter().GetResult();
        runner.Join();
    }

    /// <summary>A project's web server listens only at 127.0.0.1 on a port that is free now.</summary>
    public static void SetFreeLoopbackPort(CodabixProjectSettings settings)
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        settings.HttpPort = null;
        settings.HttpBindingSettings = new CodabixHttpBindingSettings(new[] { new CodabixHttpBinding(IPAddress.Loopback.ToString(), port) }, CodabixHttpHstsSetting.No, false);
    }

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
        try
        {
            this.Stop();
        }
        finally
        {
            this.client.Dispose();
            System.IO.Directory.Delete(this.Directory, true);
        }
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
