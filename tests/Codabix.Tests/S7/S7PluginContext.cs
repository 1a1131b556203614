using System.Runtime.CompilerServices;
using System.Runtime.Loader;

namespace Codabix.Tests.S7;

/// <summary>
/// The S7 plugin the tests use directly (the S7 alias, not copied beside the tests) is the copy in the program's plugins
/// directory, loaded in a context of its own: an assembly of the default context named like a plugin is taken for one of
/// the host's own, so the engine the tests start would not load the S7 plugin once a test had used it.
/// </summary>
internal static class S7PluginContext
{
    [ModuleInitializer]
    internal static void Initialize()
    {
        var context = new AssemblyLoadContext("S7 device plugin (tests)");
        var path = Path.Combine(AppContext.BaseDirectory, "plugins", "Codabix.S7DevicePlugin", "Codabix.S7DevicePlugin.dll");
        AssemblyLoadContext.Default.Resolving += (_, name) => name.Name == "Codabix.S7DevicePlugin" ? context.LoadFromAssemblyPath(path) : null;
    }
}
