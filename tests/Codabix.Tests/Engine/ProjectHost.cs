using System.Net;
using System.Net.Sockets;
using Codabix.Configuration;
using Codabix.Engine;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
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

    /// <summary>Switches a channel on as a user does (its Control/IsActive node): a direct Start races the scheduled stop of a new channel.</summary>
    public async Task SwitchOnAsync(ICodabixEntity channel)
    {
        using var nodeLock = await this.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write);
        await nodeLock.WriteNodeValuesAsync(new CodabixWriteNodeValueTuple(channel.Binding.Node!.FindNode(new[] { "Control", "IsActive" })!, new CodabixNodeValue(true)));
    }

    /// <summary>
    /// Switches a channel on and sees the licence check refuse it (without a licence its volume is 0): its status is -1
    /// with a text that starts with <paramref name="message"/>.
    /// </summary>
    public async Task SwitchOnWithoutLicenceAsync(Codabix.EntityModel.Modules.CodabixModuleChannel channel, string message = "Free-use license exceeded")
    {
        await this.SwitchOnAsync(channel);
        await WaitForAsync(() => channel.Status.Code == -1);
        Assert.StartsWith(message, channel.Status.Text);
    }

    /// <summary>
    /// Starts the channel's runtime (the type <paramref name="typeName"/> of the plugin) as a channel with a licence volume
    /// starts it, behind the licence check: constructed with the channel and no licence option, then its <paramref name="start"/> called.
    /// </summary>
    public static object StartLicensed(Codabix.EntityModel.Modules.CodabixModuleChannel channel, string typeName, string start = "Start")
    {
        var runtime = Activator.CreateInstance(channel.GetType().Assembly.GetType(typeName)!, channel, null)!;
        Invoke(runtime, start);
        return runtime;
    }

    /// <summary>Stops a channel's worker: a worker must be prepared for its stop before it stops.</summary>
    public static void StopWorker(object worker)
    {
        Invoke(worker, "PrepareStop");
        Invoke(worker, "Stop");
    }

    /// <summary>The plugin's device whose type is named <paramref name="typeName"/>.</summary>
    public ICodabixDevice GetDevice(string typeName) =>
        (ICodabixDevice)((ICodabixEntityService)this.GetService<ICodabixDeviceService>()).GetEntities().Single(d => d.GetType().Name == typeName);

    /// <summary>
    /// Adds a channel to the plugin's device as the configuration does (under the entity service's write lock): a new
    /// <paramref name="channelType"/> of the device's assembly (with the identifier <paramref name="id"/> if given), named
    /// <paramref name="name"/> if given, which <paramref name="configure"/> sees before it is added.
    /// </summary>
    public CodabixDeviceChannel AddChannel(string deviceType, string channelType, string? name = null, Guid? id = null, Action<CodabixDeviceChannel>? configure = null)
    {
        var device = this.GetDevice(deviceType);
        var type = device.GetType().Assembly.GetType(channelType)!;
        var channel = (CodabixDeviceChannel)(id == null ? Activator.CreateInstance(type, true) : Activator.CreateInstance(type, id.Value))!;
        if (name != null)
            channel.Name = name;
        using (((CodabixEntity)device).Binding.Service.LockWrite())
        {
            configure?.Invoke(channel);
            Invoke(device.Channels, "Add", channel);
            device.Save();
        }
        return channel;
    }

    /// <summary>A node below the entity's node.</summary>
    public ICodabixNode FindNode(ICodabixEntity entity, params string[] path)
    {
        using var nodeLock = this.GetService<ICodabixNodeService>().EnterLock();
        return entity.Binding.Node!.FindNode(path) ?? throw new KeyNotFoundException(string.Join("/", path));
    }

    /// <summary>Creates a value node below the entity's node whose path (its address in the device) is <paramref name="path"/>.</summary>
    public ICodabixNode CreateVariable(ICodabixEntity parent, string name, string path, CodabixTypeCode type, bool array = false)
    {
        using var nodeLock = this.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write);
        return nodeLock.CreateNode(new CodabixNodeStructure
        {
            ParentIdentifier = parent.Binding.Node!.Identifier,
            Name = name,
            Type = CodabixNodeType.Value,
            ValueType = CodabixType.GetType(type, array),
            Path = path,
            PathType = CodabixType.GetType(CodabixTypeCode.String),
        });
    }

    /// <summary>The node's current value (not read from its device).</summary>
    public object? ReadValue(ICodabixNode node)
    {
        using var nodeLock = this.GetService<ICodabixNodeService>().EnterLock();
        return nodeLock.ReadNodeValues(new[] { node }, null)[0]?.Value;
    }

    /// <summary>
    /// Reads the nodes from their device: the worker writes the values it read under a lock of its own (a read with
    /// maxAge 0 under a held lock would wait for it), so the lock is released before the values are awaited.
    /// </summary>
    public async Task<IReadOnlyList<CodabixNodeValue>> ReadValuesAsync(params ICodabixNode[] nodes)
    {
        var read = new TaskCompletionSource<IReadOnlyList<CodabixNodeValue>>(TaskCreationOptions.RunContinuationsAsynchronously);
        using (var nodeLock = this.GetService<ICodabixNodeService>().EnterLock())
            nodeLock.ReadNodeValuesWithCallback(nodes, 0, values => read.SetResult(values.ToArray()));
        return await read.Task.WaitAsync(TimeSpan.FromSeconds(20));
    }

    /// <summary>Writes a value to the node (to its device): the node's status.</summary>
    public async Task<CodabixNodeValueStatus?> WriteValueAsync(ICodabixNode node, object value)
    {
        using var nodeLock = await this.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write);
        return (await nodeLock.WriteNodeValuesAsync(new CodabixWriteNodeValueTuple(node, new CodabixNodeValue(value))).WaitAsync(TimeSpan.FromSeconds(20)))[0];
    }

    /// <summary>Waits up to 20 seconds for the condition.</summary>
    public static async Task WaitForAsync(Func<bool> condition)
    {
        for (var i = 0; i < 200 && !condition(); i++)
            await Task.Delay(100);

        Assert.True(condition());
    }

    /// <summary>Calls a public method of a plugin's object (its assembly is not referenced) with these arguments.</summary>
    public static object? Invoke(object target, string method, params object[] arguments) =>
        target.GetType().GetMethod(method, arguments.Select(a => a.GetType()).ToArray())!.Invoke(target, arguments);

    /// <summary>A public property of a plugin's object (its assembly is not referenced).</summary>
    public static object Get(object target, string property) => target.GetType().GetProperty(property)!.GetValue(target)!;

    /// <summary>The engine's service log (logs/service in the project directory), which has the plugins' messages too.</summary>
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

    /// <summary>A TCP port of 127.0.0.1 that is free now.</summary>
    public static int GetFreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
