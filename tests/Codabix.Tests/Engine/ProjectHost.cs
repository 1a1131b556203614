using System.Net;
using System.Net.Sockets;
using Codabix.Configuration;
using Codabix.Engine;
using Codabix.Host.Host;
using Codabix.Host.Utils;

namespace Codabix.Tests.Engine;

/// <summary>
/// Runs a project in a temp directory the way the console program does (HostConsole.RunServer): licence, project settings
/// (a directory without a project file gets new settings and new databases), web server and engine on the host runner's
/// thread; the web server listens on 127.0.0.1 at a free port. Dispose stops the engine and the web server and deletes the directory.
/// </summary>
internal sealed class ProjectHost : IDisposable
{
    private CodabixHostRunner? runner;
    private CodabixHost? host;

    public ProjectHost(Action<CodabixProjectSettings>? configureNewProject = null)
    {
        this.Directory = System.IO.Directory.CreateTempSubdirectory("codabix-project-").FullName;
        this.ConfigureNewProject = configureNewProject;
    }

    public string Directory { get; }

    public Action<CodabixProjectSettings>? ConfigureNewProject { get; }

    /// <summary>The messages the engine passed to the console's log callback.</summary>
    public List<(string Message, CodabixRuntimeLogCategory Category)> Log { get; } = new();

    public ICodabixServiceProvider Services => Codabix.Plugin.CodabixPluginManager.ServiceProvider!;

    public T GetService<T>() where T : ICodabixService => this.Services.GetServices<T>().First();

    public void Start()
    {
        CodabixEngine.InitializeLicense();

        var isNewProject = !File.Exists(CodabixProjectSettings.GetProjectSettingsFilePath(this.Directory));
        if (isNewProject)
        {
            HostUtils.LoadOrCreateNewProjectSettings(this.Directory, out var newProjectSettings);
            SetFreeLoopbackPort(newProjectSettings);
            this.ConfigureNewProject?.Invoke(newProjectSettings);
            CodabixProjectSettings.SaveToDirectory(this.Directory, newProjectSettings);
        }

        CodabixProjectSettings.InitializeSingletonProjectSettings(this.Directory);
        var projectSettings = CodabixProjectSettings.Instance;

        var bindings = new List<(CodabixHttpBinding Binding, bool Required)>();
        bindings.AddRange(CodabixHost.GetDefaultHttpServerBindings(projectSettings.HttpPort, projectSettings.HttpBindingSettings.UseLocalPort));
        bindings.AddRange(projectSettings.HttpBindingSettings.HttpBindings.Select(binding => (binding, false)));

        var host = new CodabixHost();
        var runner = new CodabixHostRunner();
        runner.Start();
        try
        {
            runner.ScheduleAction(() =>
            {
                var bindingErrors = host.StartWebServer(bindings);
                try
                {
                    host.StartEngine(isNewProject, false, bindingErrors, action => runner.ScheduleAction(action, false, true), this.WriteLog, null);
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
    }

    public void Stop()
    {
        if (this.runner == null)
        {
            return;
        }

        var (host, runner) = (this.host!, this.runner);
        (this.host, this.runner) = (null, null);
        runner.ScheduleAction(() =>
        {
            host.StopEngine(this.WriteLog, null);
            host.StopWebServer();
        }, true).GetAwaiter().GetResult();
        runner.Join();
    }

    public void Restart()
    {
        this.Stop();
        this.Start();
    }

    /// <summary>The engine's service log (logs/service in the project directory), which has the plugins' messages too.</summary>
    /// <summary>Switches a channel on as a user does (its Control/IsActive node): a direct Start races the scheduled stop of a new channel.</summary>
    public async Task SwitchOnAsync(Codabix.EntityModel.ICodabixEntity channel)
    {
        using var nodeLock = await this.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write);
        await nodeLock.WriteNodeValuesAsync(new CodabixWriteNodeValueTuple(channel.Binding.Node!.FindNode(new[] { "Control", "IsActive" })!, new CodabixNodeValue(true)));
    }

    public string ReadServiceLog()
    {
        using var stream = new FileStream(Path.Combine(this.Directory, "logs", "service"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        return new StreamReader(stream).ReadToEnd();
    }

    public void Dispose()
    {
        try
        {
            this.Stop();
        }
        finally
        {
            System.IO.Directory.Delete(this.Directory, true);
        }
    }

    private void WriteLog(string message, CodabixRuntimeLogCategory category)
    {
        lock (this.Log)
        {
            this.Log.Add((message, category));
        }
    }

    /// <summary>A project's web server listens only at 127.0.0.1 on a port that is free now.</summary>
    public static void SetFreeLoopbackPort(CodabixProjectSettings settings)
    {
        settings.HttpPort = null;
        settings.HttpBindingSettings = new CodabixHttpBindingSettings(new[] { new CodabixHttpBinding(IPAddress.Loopback.ToString(), GetFreePort()) },
            CodabixHttpHstsSetting.No, false);
    }

    /// <summary>
    /// Writes a project file alone (as a user writes one by hand): the web server listens only at 127.0.0.1 on a port that
    /// is free now. Returns the port.
    /// </summary>
    public static int WriteLoopbackProjectFile(string directory)
    {
        int port = GetFreePort();
        File.WriteAllText(CodabixProjectSettings.GetProjectSettingsFilePath(directory),
            "{\"serverSettings\":{\"httpPort\":null,\"httpSettings\":{\"useLocalPort\":false,\"bindings\":[{\"hostname\":\"127.0.0.1\",\"port\":" + port
            + ",\"https\":false,\"httpSysHttpsCertificateIsWebhostingStore\":false}]}}}");
        return port;
    }

    private static int GetFreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
