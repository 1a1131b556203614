using System.Runtime.Loader;

internal sealed class PluginLoadContext : System.Runtime.Loader.AssemblyLoadContext
{
  private readonly AssemblyDependencyResolver mDependencyResolver;

  public PluginLoadContext(string pluginAssemblyPath, string? name = null, bool isCollectible = false)
    : base(name, isCollectible)
  {
    this.mDependencyResolver = new AssemblyDependencyResolver(pluginAssemblyPath);
  }

  // the host's assemblies (Codabix.Core, Codabix.Plugin, the framework, ...) are shared with the plugins
  private static readonly Dictionary<string, string> sHostAssemblyPaths = ((string?)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") ?? string.Empty)
    .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries).DistinctBy(Path.GetFileNameWithoutExtension, StringComparer.OrdinalIgnoreCase).ToDictionary(path => Path.GetFileNameWithoutExtension(path), StringComparer.OrdinalIgnoreCase);

  protected override System.Reflection.Assembly? Load(System.Reflection.AssemblyName assemblyName)
  {
    // unless the plugin needs a newer version than the host's (the REST plugin's JwtBearer needs System.IdentityModel.Tokens.Jwt 8.19, the host has 8.16 for SqlClient): then its own copy
    if (sHostAssemblyPaths.TryGetValue(assemblyName.Name!, out var hostPath) && !(assemblyName.Version > System.Reflection.AssemblyName.GetAssemblyName(hostPath).Version)) { return null; }

    var path = this.mDependencyResolver.ResolveAssemblyToPath(assemblyName);
    return path is not null ? LoadFromAssemblyPath(path) : null;
  }

  protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
  {
    var path = this.mDependencyResolver.ResolveUnmanagedDllToPath(unmanagedDllName);
    if (path is not null) { return LoadUnmanagedDllFromPath(path); }

    return IntPtr.Zero;
  }
}
