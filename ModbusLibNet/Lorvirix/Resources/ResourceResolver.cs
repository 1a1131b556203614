/*
 * Finds a ResourceManager for a type and caches it per type. The first lookup tries the type's
 * assembly manifest resources, then static members of the type that return a ResourceManager. Only
 * successful lookups are cached, so a type with no resources is searched again on every call.
 * ResolveString returns null when no manager is found.
 */
using System.Globalization;
using System.Reflection;
using System.Resources;

namespace Lorvirix.Resources;

internal static class ResourceResolver
{
    private static readonly Dictionary<Type, ResourceManager> resourceManagers = new();
    private static readonly object syncLock = new();

    public static ResourceManager? ResolveManager<T>() where T : class => ResolveManager(typeof(T));

    public static ResourceManager? ResolveManager(Type type)
    {
        Guard.DenyNull(type);

        _ = Resolve(type, out var resourceManager);

        return resourceManager;
    }

    public static string? ResolveString(Type type, string name)
    {
        Guard.DenyNull(type);
        Guard.DenyNull(name);

        return Resolve(type, out var resourceManager) ? resourceManager!.GetString(name) : null;
    }

    public static string? ResolveString(Type type, string name, CultureInfo culture)
    {
        Guard.DenyNull(type);
        Guard.DenyNull(name);

        return Resolve(type, out var resourceManager) ? resourceManager!.GetString(name, culture) : null;
    }

    /// <summary>
    /// The lock is held while reflection and member invocation run, so all first-time resolutions
    /// happen one at a time.
    /// </summary>
    private static bool Resolve(Type type, out ResourceManager? resourceManager)
    {
        lock (syncLock)
        {
            if (!resourceManagers.TryGetValue(type, out resourceManager))
            {
                if (TryResolveFromAssembly(type, out resourceManager) || TryResolveFromMethods(type, out resourceManager))
                {
                    resourceManagers.Add(type, resourceManager!);
                }
            }

            return resourceManager is not null;
        }
    }

    /// <summary>
    /// Members are tried in the order GetMembers returns them, and the first non-null manager wins.
    /// The property or method type must be exactly ResourceManager, and methods are invoked with no
    /// arguments.
    /// </summary>
    private static bool TryResolveFromMethods(Type type, out ResourceManager? resourceManager)
    {
        resourceManager = null;

        var flags =
         BindingFlags.NonPublic | BindingFlags.Public |
         BindingFlags.InvokeMethod | BindingFlags.GetProperty |
         BindingFlags.Static;

        foreach (var member in type.GetMembers(flags))
        {
            if (member is PropertyInfo pi && pi.PropertyType == typeof(ResourceManager))
            {
                resourceManager = pi.GetValue(null) as ResourceManager;
            }
            else if (member is MethodInfo mi && mi.ReturnType == typeof(ResourceManager))
            {
                resourceManager = mi.Invoke(null, null) as ResourceManager;
            }

            if (resourceManager is not null)
            {
                break;
            }
        }

        return resourceManager is not null;
    }

    private static bool TryResolveFromAssembly(Type type, out ResourceManager? resourceManager)
    {
        resourceManager = null;

        // The match is case-insensitive and takes the first manifest name in enumeration order
        // that ends with this text.
        var endsWith = type.Name + ".resources";

        foreach (var manifestResourceName in type.Assembly.GetManifestResourceNames())
        {
            if (manifestResourceName.EndsWith(endsWith, StringComparison.OrdinalIgnoreCase))
            {
                // Removes only the trailing ".resources". For example,
                // "ModbusLibNet.Properties.Strings.resources" becomes the base name
                // "ModbusLibNet.Properties.Strings".
                var baseName = Path.GetFileNameWithoutExtension(manifestResourceName);
                resourceManager = new(baseName, type.Assembly);
                break;
            }
        }

        return resourceManager is not null;
    }
}
