using System.Runtime.Loader;

internal sealed class PluginLoadContext : System.Runtime.Loader.AssemblyLoadContext
{
  private readonly AssemblyDependencyResolver mDependencyResolver;

  public PluginLoadContext(string pluginAssemblyPath, string? name = null, bool isCollectible = false)
    : base(name, isCollectible)
  {
    this.mDependencyResolver = new AssemblyDependencyResolver(pluginAssemblyPath);
  }

  protected override IntPtr LoadUnmanagedDll(string unmanagedDllName)
  {
    var path = this.mDependencyResolver.ResolveUnmanagedDllToPath(unmanagedDllName);
    if (path is not null) { return LoadUnmanagedDllFromPath(path); }

    return IntPtr.Zero;
  }
}
