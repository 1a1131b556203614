using Codabix;
using Codabix.LicenseModel;
using Codabix.Plugin;
using Lorvirix;
using System.Globalization;
using System.Reflection;
using System.Runtime.Loader;

internal partial class PluginHost
{
  private readonly bool mEngineLicenseIsInGracePeriod;

  private int mRestartRequested;

  private bool mDisposed;

  public PluginHost(AssemblyLoadContext assemblyLoadContext, Assembly pluginAssembly, string pluginAssemblyPath, string configurationDirectoryPath, CodabixProductOptions? licenseProductOptions, bool enableFileNamesRuleChecks, bool engineLicenseIsInGracePeriod)
    : this(assemblyLoadContext, pluginAssembly, pluginAssemblyPath, configurationDirectoryPath, licenseProductOptions, enableFileNamesRuleChecks)
  {
    this.mEngineLicenseIsInGracePeriod = engineLicenseIsInGracePeriod;
  }

  /// <summary>
  /// Raised when the host has events to deliver (the plugin manager then calls <see cref="HandlePendingEvents"/> on the entity task scheduler).
  /// </summary>
  public event EventHandler? PluginDataProviderClient
  {
    add { this.mStateChanged += value; }
    remove { this.mStateChanged -= value; }
  }

  public Assembly ContainedAssembly => this.mPluginAssembly;

  public string DataDirectory => this.mPluginAssemblyPath;

  public string RelativeDataDirectory => this.mConfigurationDirectoryPath;

  public CodabixProductOptions? EngineLicenseProductOptions => this.mLicenseProductOptions;

  public bool EngineLicenseIsInGracePeriod => this.mEngineLicenseIsInGracePeriod;

  public ICodabixServiceProvider ServiceProvider => CodabixPluginManager.ServiceProvider;

  /// <summary>
  /// Creates the plugins of the assembly: every non-abstract <see cref="ICodabixPlugin"/> class, through its constructor taking the host,
  /// or through its parameterless constructor with the host attached.
  /// </summary>
  public void CreateAndInitializePluginInstance(bool isLivingObject)
  {
    Directory.CreateDirectory(this.mPluginAssemblyPath);

    foreach (var type in this.mPluginAssembly.GetTypes())
    {
      if (type.IsAbstract || type.IsGenericTypeDefinition || !typeof(ICodabixPlugin).IsAssignableFrom(type))
      {
        continue;
      }

      var constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, mCodabixPluginHostFactoryMethodParameterTypes, null);

      var plugin = constructor is not null
        ? (ICodabixPlugin)constructor.Invoke(new object[] { this })
        : CodabixPlugin.CreateAttached(type, this);

      if (!isLivingObject)
      {
        CodabixRuntimeLog.LogDebug($"[PluginManager] - Created plugin \"{type.FullName}\" of \"{this.mPluginAssembly}\".");
      }

      this.mPlugins.Add(plugin);
    }
  }

  /// <summary>
  /// Starts the plugins.
  /// </summary>
  public void InvokePostInitializeCallback(Action<string>? updateStatusCallback)
  {
    foreach (var plugin in this.mPlugins)
    {
      updateStatusCallback?.Invoke(string.Format(CultureInfo.InvariantCulture, "Starting plugin \"{0}\" ...", plugin.Title ?? plugin.GetType().Name));

      var e = new CodabixPluginEventArgs(plugin);
      this.PluginStarting?.Invoke(this, e);
      plugin.Start();
      this.PluginStarted?.Invoke(this, e);
    }
  }

  /// <summary>
  /// Stops the plugins (in reverse order).
  /// </summary>
  public void InvokePreUnloadCallback(Action<string>? updateStatusCallback)
  {
    for (var i = this.mPlugins.Count - 1; i >= 0; --i)
    {
      var plugin = this.mPlugins[i];

      updateStatusCallback?.Invoke(string.Format(CultureInfo.InvariantCulture, "Stopping plugin \"{0}\" ...", plugin.Title ?? plugin.GetType().Name));

      var e = new CodabixPluginEventArgs(plugin);
      this.PluginStopping?.Invoke(this, e);

      try
      {
        plugin.Stop();
      }
      catch (Exception x) when (x.CanCatch())
      {
        CodabixRuntimeLog.LogError($"Failed to stop plugin \"{plugin.GetType().FullName}\": " + x.Message);
      }

      this.PluginStopped?.Invoke(this, e);
    }
  }

  /// <summary>
  /// Restarts the plugins of this host when one of them requested it (for example when its license became valid or invalid).
  /// </summary>
  public void HandlePendingEvents()
  {
    if (Interlocked.Exchange(ref this.mRestartRequested, 0) == 0)
    {
      return;
    }

    CodabixRuntimeLog.LogInfo($"[PluginManager] - Restarting the plugins of \"{this.mPluginAssembly}\" ...");

    this.InvokePreUnloadCallback(null);
    this.InvokePostInitializeCallback(null);
  }

  public void RequestRestart()
  {
    Interlocked.Exchange(ref this.mRestartRequested, 1);

    this.mStateChanged?.Invoke(this, EventArgs.Empty);
  }

  /// <summary>
  /// Copies the settings file of the plugin beside it ("&lt;file&gt;.&lt;UTC time&gt;.bak").
  /// </summary>
  public void CreateSettingsFileBackup(CodabixPlugin plugin)
  {
    Guard.DenyNull(plugin, nameof(plugin));

    var path = plugin.SettingsActualFilePath;

    if (!plugin.AllowSettingsBackup || path is null || !File.Exists(path))
    {
      return;
    }

    File.Copy(path, path + "." + DateTime.UtcNow.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) + ".bak", true);
  }

  protected virtual void Dispose(bool disposing)
  {
    if (this.mDisposed)
    {
      return;
    }

    this.mDisposed = true;

    if (disposing)
    {
      this.mPlugins.Clear();
      this.mStateChanged = null;

      if (this.mAssemblyLoadContext is { IsCollectible: true })
      {
        this.mAssemblyLoadContext.Unload();
      }
    }
  }
}
