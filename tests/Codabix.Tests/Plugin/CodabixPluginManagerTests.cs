using System.Runtime.Loader;
using Codabix.Environment;
using Codabix.Plugin;

namespace Codabix.Tests.Plugin;

[Collection(EngineCollection.Name)]
public class CodabixPluginManagerTests : IDisposable
{
    private const string DemoData = "Codabix.DemoDataContinuous";

    private readonly string directory = Directory.CreateTempSubdirectory("codabix-plugins-").FullName;
    private readonly string[] commandLine = CodabixEnvironment.ProcessedCommandLineArguments;
    private readonly NodeTreeStandIn tree = new();

    public CodabixPluginManagerTests()
    {
        CodabixPluginManager.ServiceProvider = this.tree;
    }

    public void Dispose()
    {
        CodabixPluginManager.Stop(null);
        CodabixPluginManager.ServiceProvider = null;
        CodabixEnvironment.ProcessedCommandLineArguments = this.commandLine;
        Directory.Delete(this.directory, true);
    }

    /// <summary>
    /// Starts the plugin manager on a plugins directory laid out as the program's (one folder per plugin) that holds the
    /// DemoData plugin built beside the tests and a copy of a shared host assembly, which is no plugin; the engine passes
    /// no license code data (it has no license).
    /// </summary>
    private ICodabixPlugin StartDemoData(bool engineLicenseIsInGracePeriod)
    {
        var store = Path.Combine(this.directory, "install", "plugins");
        var folder = Directory.CreateDirectory(Path.Combine(store, DemoData)).FullName;
        foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, DemoData + ".*").Append(Path.Combine(AppContext.BaseDirectory, "Codabix.Core.dll")))
            File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
        var dataDirectory = Path.Combine(this.directory, "project", "plugins");

        CodabixPluginManager.Start(store, dataDirectory, null, null, engineLicenseIsInGracePeriod, (_, _) => null, null);

        var plugin = Assert.Single(CodabixPluginManager.GetProviders<ICodabixPlugin>());
        Assert.Equal(DemoData + ".DemoDataContinuousPlugin", plugin.GetType().FullName);
        Assert.Equal(Path.Combine(dataDirectory, DemoData), plugin.Host.DataDirectory);
        Assert.True(Directory.Exists(plugin.Host.DataDirectory));
        return plugin;
    }

    [Fact]
    public void Start_LoadsTheDemoDataPluginIntoItsOwnContext_AndStartsAndStopsIt()
    {
        var intNode = this.tree.Add("/device/demo/DemoDataContinuous/continuousDataInt", CodabixTypeCode.Int32);
        var blobNode = this.tree.Add("/device/ioThroughputDemoDevice", CodabixTypeCode.Blob);
        CodabixEnvironment.ProcessedCommandLineArguments = new[] { CodabixPluginManager.PluginListCommandLineArgumentPrefix };

        // the engine without a license tells the plugins that they are in the grace period
        var plugin = this.StartDemoData(true);

        var context = AssemblyLoadContext.GetLoadContext(plugin.GetType().Assembly)!;
        Assert.NotSame(AssemblyLoadContext.Default, context);
        Assert.Same(typeof(CodabixPlugin).Assembly, context.LoadFromAssemblyName(typeof(CodabixPlugin).Assembly.GetName()));
        Assert.DoesNotContain(AssemblyLoadContext.All, c => c != AssemblyLoadContext.Default && c.Assemblies.Any(a => a.GetName().Name == "Codabix.Core"));

        Assert.Equal(CodabixPluginState.Started, plugin.State);
        Assert.True(SpinWait.SpinUntil(() => intNode.Value is not null && blobNode.Value is not null, TimeSpan.FromSeconds(10)));
        Assert.InRange((int)intNode.Value!.Value!, -20, 90);
        Assert.Equal("application/x-sem", ((CodabixBlob)blobNode.Value!.Value!).MediaType);

        CodabixPluginManager.Stop(null);
        Assert.Equal(CodabixPluginState.Stopped, plugin.State);
    }

    [Fact]
    public void Start_WithoutLicenseOutsideTheGracePeriod_LoadsButDoesNotStartThePlugin()
    {
        var intNode = this.tree.Add("/device/demo/DemoDataContinuous/continuousDataInt", CodabixTypeCode.Int32);

        var plugin = this.StartDemoData(false);

        Assert.Equal(CodabixPluginState.Created, plugin.State);
        Thread.Sleep(300);
        Assert.Null(intNode.Value);
    }
}
