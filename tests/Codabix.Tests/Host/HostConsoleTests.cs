using System.IO.Compression;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Codabix.Tests.Engine;

namespace Codabix.Tests.Host;

/// <summary>
/// The program (codabix): HostConsole.Run is Main with a cancellation that stops the server as Ctrl+C does.
/// </summary>
[Collection(EngineCollection.Name)]
public class HostConsoleTests : IDisposable
{
    private readonly string directory = Directory.CreateTempSubdirectory("codabix-host-").FullName;

    public void Dispose() => Directory.Delete(this.directory, true);

    /// <summary>
    /// Runs the program on a project directory that holds only a project file (a binding on 127.0.0.1 and a free port) and
    /// web files: the project gets its databases, the web server answers the engine status, the engine's /api and the
    /// web files; the cancellation stops the engine and the web server.
    /// </summary>
    [Fact]
    public async Task Run_ServesTheEngineAndTheWebFiles_UntilStopped()
    {
        int port = ProjectHost.WriteLoopbackProjectFile(this.directory);
        var webfiles = Path.Combine(this.directory, "webfiles");
        Directory.CreateDirectory(Path.Combine(webfiles, "app"));
        File.WriteAllText(Path.Combine(webfiles, "index.html"), "root");
        File.WriteAllText(Path.Combine(webfiles, "app", "index.html"), "app");
        using (var gz = new GZipStream(File.Create(Path.Combine(webfiles, "app", "main.js.gz")), CompressionLevel.Fastest))
            gz.Write("main"u8);

        using var stop = new CancellationTokenSource();
        int exitCode;
        var run = Task.Run(() => HostConsole.Run(new[] { "--project-directory=" + this.directory }, stop.Token));
        using var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, AutomaticDecompression = DecompressionMethods.None })
        {
            BaseAddress = new Uri($"http://127.0.0.1:{port}"),
        };
        try
        {
            HttpResponseMessage? status = null;
            for (var i = 0; i < 300 && status == null && !run.IsCompleted; i++)
            {
                try { status = await client.GetAsync("/GetEngineProgressStatus"); }
                catch (HttpRequestException) { await Task.Delay(100); }
            }
            Assert.False(run.IsCompleted, "the program ended before its web server answered");
            Assert.Equal(HttpStatusCode.OK, status!.StatusCode);
            Assert.StartsWith("{\"Status\":", await status.Content.ReadAsStringAsync());

            // the engine's API (requests wait while the engine starts)
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/api/")).StatusCode);
            Assert.Equal("{\"Status\":null}", await client.GetStringAsync("/GetEngineProgressStatus"));
            Assert.True(File.Exists(Path.Combine(this.directory, "codabixdb.db")));

            // web files: default documents with an Expires header, the gzip variant, a folder redirect, 404 below the
            // web files folder, and no way out of it
            var root = await client.GetAsync("/");
            Assert.Equal("root", await root.Content.ReadAsStringAsync());
            Assert.NotNull(root.Content.Headers.Expires);
            Assert.Null(root.Headers.CacheControl);
            Assert.Equal("app", await client.GetStringAsync("/app/"));
            var script = await client.GetAsync("/app/main.js");
            Assert.Equal("gzip", Assert.Single(script.Content.Headers.ContentEncoding));
            Assert.Equal("text/javascript", script.Content.Headers.ContentType?.MediaType);
            using (var unzip = new GZipStream(await script.Content.ReadAsStreamAsync(), CompressionMode.Decompress))
                Assert.Equal("main", await new StreamReader(unzip, Encoding.UTF8).ReadToEndAsync());
            var folder = await client.GetAsync("/app?x=1");
            Assert.Equal(HttpStatusCode.Found, folder.StatusCode);
            Assert.Equal("/app/?x=1", folder.Headers.Location?.OriginalString);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/app/missing.js")).StatusCode);
            Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("/..%2Fproject.cbxproj")).StatusCode);
        }
        finally
        {
            stop.Cancel();
            exitCode = await run.WaitAsync(TimeSpan.FromSeconds(60));
        }

        Assert.Equal(0, exitCode);
        await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync("/GetEngineProgressStatus"));
    }

    /// <summary>
    /// The command line: help lists the commands, an unknown option is refused with a message, and off Windows the
    /// service commands say that they are for Windows.
    /// </summary>
    [Fact]
    public void Run_HelpAndRefusedCommandLines()
    {
        var (output, error) = (Console.Out, Console.Error);
        var (help, refused) = (new StringWriter(), new StringWriter());
        try
        {
            Console.SetOut(help);
            Console.SetError(refused);

            Assert.Equal(0, HostConsole.Run(new[] { "help" }, default));
            Assert.Equal(2, HostConsole.Run(new[] { "run", "--bogus" }, default));
            if (!OperatingSystem.IsWindows())
                Assert.Equal(1, HostConsole.Run(new[] { "status" }, default));
        }
        finally
        {
            Console.SetOut(output);
            Console.SetError(error);
        }

        var overview = Regex.Replace(help.ToString(), "\u001b\\[[0-9;]*m", string.Empty);
        foreach (var command in new[] { "run", "install", "uninstall", "start", "stop", "restart", "status", "license", "help" })
            Assert.Contains("  " + command + " ", overview);
        Assert.Contains("Unknown option \"--bogus\" for run", refused.ToString());
        if (!OperatingSystem.IsWindows())
            Assert.Contains("Windows only", refused.ToString());
    }
}
