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
  private static readonly HashSet<string> sHostAssemblyNames = ((string?)AppContext.GetData("TRUSTED_PLATFORM_ASSEMBLIES") ?? string.Empty)
    .Split(Path.PathSeparator, StringSplitOptions.RemoveEmptyEntries).Select(Path.GetFileNameWithoutExtension).ToHashSet(StringComparer.OrdinalIgnoreCase)!;

  protected override System.Reflection.Assembly? Load(System.Reflection.AssemblyName assemblyName)
  {
    if (sHostAssemblyNames.Contains(assemblyName.Name!)) { return null; }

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
