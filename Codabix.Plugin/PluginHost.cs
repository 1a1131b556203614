/*
 * Holds the plugins from one loaded assembly, together with that assembly, its load context, its
 * paths, the optional license options and a flag. The plugin list starts empty. Lookups are lazy
 * iterators over that list, so they see it as it is when enumerated. Services come first from the
 * manager's global provider, if one is set, and then from each plugin that is itself a service
 * provider.
 */
using Codabix;
using Codabix.LicenseModel;
using Codabix.Plugin;
using Lorvirix;
using System.Reflection;
using System.Runtime.Loader;
using System.Collections;

internal partial class PluginHost : ICodabixPluginHost, IDisposable
{
  private readonly Assembly mPluginAssembly;

  private readonly AssemblyLoadContext mAssemblyLoadContext;

  private readonly string mPluginAssemblyPath;

  private readonly string mConfigurationDirectoryPath;

  private readonly CodabixProductOptions? mLicenseProductOptions;

  private readonly bool mEnableFileNamesRuleChecks;

  private readonly List<ICodabixPlugin> mPlugins;

  private EventHandler? mStateChanged;

  public PluginHost(AssemblyLoadContext assemblyLoadContext, Assembly pluginAssembly, string pluginAssemblyPath, string configurationDirectoryPath, CodabixProductOptions? licenseProductOptions, bool enableFileNamesRuleChecks)
  {
    Guard.DenyNull(pluginAssembly);
    Guard.DenyNullOrEmpty(pluginAssemblyPath);

    this.mAssemblyLoadContext = assemblyLoadContext;
    this.mPluginAssembly = pluginAssembly;
    this.mPluginAssemblyPath = pluginAssemblyPath;
    this.mConfigurationDirectoryPath = configurationDirectoryPath;
    this.mLicenseProductOptions = licenseProductOptions;
    this.mEnableFileNamesRuleChecks = enableFileNamesRuleChecks;
    this.mPlugins = new List<ICodabixPlugin>();
  }

  private static readonly Type[] mCodabixPluginHostFactoryMethodParameterTypes =
    new[]
    {
      typeof(ICodabixPluginHost)
    };

  public event EventHandler<CodabixPluginEventArgs>? PluginStarting;

  public event EventHandler<CodabixPluginEventArgs>? PluginStarted;

  public event EventHandler<CodabixPluginEventArgs>? PluginStopping;

  public event EventHandler<CodabixPluginEventArgs>? PluginStopped;

  public void Dispose()
  {
    this.Dispose(true);
    GC.SuppressFinalize(this);
  }

  public IEnumerable<ICodabixPlugin> GetPlugins()
  {
    // Yielding item by item stops callers from casting back to the list and changing it. Changing
    // the list while a caller enumerates makes the enumeration throw.
    foreach (var plugin in this.mPlugins) { yield return plugin; }
  }

  public IEnumerable<T> GetServices<T>() where T : ICodabixService
  {
    // This is read only when enumeration starts, not when GetServices is called.
    var serviceProvider = CodabixPluginManager.ServiceProvider;
    if (serviceProvider is not null)
    {
      foreach (var service in serviceProvider.GetServices<T>()) { yield return service; }
    }

    foreach (var provider in this.GetProviders<ICodabixServiceProvider>())
    {
      foreach (var service in provider.GetServices<T>()) { yield return service; }
    }
  }

  public IEnumerable<T> GetProviders<T>()
  {
    foreach (var plugin in this.mPlugins)
    {
      // Checks the plugin's runtime type, so a plugin matches when its concrete class implements
      // or derives from T.
      if (typeof(T).IsAssignableFrom(plugin.GetType()))
      {
        // The cast goes through object because T has no constraint tying it to ICodabixPlugin.
        yield return (T)((object)plugin);
      }
    }
  }
}
