/*
 * Finds and caches a ResourceManager for each resources type. It first matches an embedded
 * .resources stream named after the type, then reads a static ResourceManager property or calls a
 * parameterless static method that returns one. One lock guards both the resolution and the cache
 * dictionary. Only successful results are stored, so a type without a manager is searched again on
 * every call. String lookups return null when no manager is found.
 */
namespace Lorvirix.Resources
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Reflection;
    using System.Resources;

    public static class ResourceResolver
    {
        /// <summary>
        /// Dictionary is not thread-safe, so every read and write goes through syncRoot.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Dictionary<Type, ResourceManager> resourceManagers = new();

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly object syncRoot = new();

        public static ResourceManager ResolveManager<T>() where T : class
        {
            return ResolveManager(typeof(T));
        }

        public static ResourceManager ResolveManager(Type resourcesType)
        {
            Guard.DenyNull(resourcesType, nameof(resourcesType));

            // The success flag is discarded, because the out value is already null when nothing
            // was found, so callers get null instead of an exception.
            _ = TryResolveManager(resourcesType, out var resourceManager);
            return resourceManager;
        }

        public static string ResolveString(Type resourcesType, string resourceName)
        {
            Guard.DenyNull(resourcesType, nameof(resourcesType));
            Guard.DenyNull(resourceName, nameof(resourceName));

            if (TryResolveManager(resourcesType, out var resourceManager))
            {
                // ResourceManager.GetString returns null for a missing name, so a null result can
                // mean either no manager or no entry.
                return resourceManager.GetString(resourceName);
            }

            return default;
        }

        public static string ResolveString(Type resourcesType, string resourceName, CultureInfo culture)
        {
            Guard.DenyNull(resourcesType, nameof(resourcesType));
            Guard.DenyNull(resourceName, nameof(resourceName));

            if (TryResolveManager(resourcesType, out var resourceManager))
            {
                return resourceManager.GetString(resourceName, culture);
            }

            return default;
        }

        private static bool TryResolveManager(Type resourcesType, out ResourceManager resourceManager)
        {
            // The reflection searches run inside the lock, so concurrent first lookups are
            // serialized and the same type is never resolved twice at once.
            lock (syncRoot)
            {
                if (!resourceManagers.TryGetValue(resourcesType, out resourceManager))
                {
                    // The stream-name search runs first; the member search is tried only if no
                    // matching stream is found.
                    if (TryAccessManagerField(resourcesType, out resourceManager)
                        || TryAccessManagerMemberOrMethod(resourcesType, out resourceManager))
                    {
                        // Add runs only after a cache miss inside the lock, so it cannot hit a
                        // duplicate key.
                        resourceManagers.Add(resourcesType, resourceManager);
                    }
                }

                return resourceManager != null;
            }
        }
        
        private static bool TryAccessManagerMemberOrMethod(Type type, out ResourceManager resourceManager)
        {
            resourceManager = default;
            
            var accessFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.InvokeMethod | BindingFlags.GetProperty;
            foreach (var member in type.GetMembers(accessFlags))
            {
                // Properties are read with a null target, which works because only static members
                // were enumerated.
                if (member is PropertyInfo pi && pi.PropertyType == typeof(ResourceManager) 
                    && pi.GetValue(null) is ResourceManager pr)
                {
                    resourceManager = pr;
                }
                else if (member is MethodInfo mi && mi.ReturnType == typeof(ResourceManager) 
                    && mi.Invoke(null,null) is ResourceManager mr)
                {
                    // Methods are invoked with no arguments, so only parameterless static methods
                    // can supply the manager here.
                    resourceManager = mr;
                }
                
                // The first member that yields a non-null manager wins, and which one that is
                // depends on the order GetMembers returns.
                if (resourceManager is not null)
                {
                    break;
                }
            }
            
            return resourceManager != null;
        }
        
        private static bool TryAccessManagerField(Type type, out ResourceManager resourceManager)
        {
            resourceManager = default;

            // For example, for a type named Strings, a stream named "App.Res.Strings.resources"
            // matches case-insensitively, whatever its namespace prefix is.
            var designerName = "." + type.Name + ".resources";
            var resources = type.Assembly.GetManifestResourceNames();
            foreach (var resource in resources)
            {
                if (resource.EndsWith(designerName, StringComparison.OrdinalIgnoreCase))
                {
                    // Stripping the extension turns "App.Res.Strings.resources" into the base name
                    // "App.Res.Strings", which ResourceManager expects.
                    var managerName = Path.GetFileNameWithoutExtension(resource);
                    resourceManager = new ResourceManager(managerName, type.Assembly);
                    // Only the first matching stream is used, and the manager is created without
                    // checking that its resources actually load.
                    break;
                }
            }

            return resourceManager != null;
        }
    }
}
