using System;
using System.Resources;
using Lorvirix;

namespace Codabix.EntityModel
{
    /// <summary>
    /// Looks up the localized texts of an <see cref="ICodabixEntityResourceContainer"/> (a schema) in its resource managers
    /// and those of its parents. A text is stored under the container's path (<c>Parent_Name</c>) for the display name,
    /// or under the path followed by <c>_</c> and a key (e.g. <c>Settings_Transport_Description</c>).
    /// </summary>
    public static class CodabixEntityResourceContainerExtensions
    {
        /// <summary>
        /// Gets the text stored for the specified key, or the display name when <paramref name="key"/> is <c>null</c>;
        /// <c>null</c> if no resource holds it.
        /// </summary>
        public static string? GetText(this ICodabixEntityResourceContainer container, string? key = null)
        {
            Guard.DenyNull(container, nameof(container));

            string? path = container.GetPath();
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            string resourceName = key is null ? path : path + "_" + key;

            for (ICodabixEntityResourceContainer? current = container; current != null; current = current.Parent)
            {
                foreach (ResourceManager manager in current.GetManagers())
                {
                    string? text = GetString(manager, resourceName);
                    if (text != null)
                    {
                        return text;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the resource path of the container: the names of its parents and its own, joined by <c>_</c>.
        /// </summary>
        public static string? GetPath(this ICodabixEntityResourceContainer container)
        {
            Guard.DenyNull(container, nameof(container));

            string? name = container.Name;
            string? parentPath = container.Parent?.Path;

            return string.IsNullOrEmpty(parentPath) ? name : parentPath + "_" + name;
        }

        // The same lookups under the names the schema classes call them by.

        public static string? ResolveResource(this ICodabixEntityResourceContainer container, string key) => container.GetText(key);

        public static string? ResolveDisplayName(this ICodabixEntityResourceContainer container) => container.GetText();

        public static string? ResolvePath(this ICodabixEntityResourceContainer container) => container.GetPath();

        private static string? GetString(ResourceManager? manager, string name)
        {
            if (manager is null)
            {
                return null;
            }

            try
            {
                return manager.GetString(name);
            }
            catch (MissingManifestResourceException)
            {
                return null;
            }
        }
    }
}

namespace Codabix.EntityModel.Schema
{
    internal static class ResourceLookup
    {
        public static string? Resolve(ICodabixEntityResourceContainer container) => container.GetPath();

        public static string? Resolve(ICodabixEntityResourceContainer container, string key) => container.GetText(key);

        public static string? ResolveDisplayName(ICodabixEntityResourceContainer container) => container.GetText();
    }
}

namespace Codabix.EntityModel.Resources
{
    internal static class ResourceContainerHelper
    {
        public static string? Resolve(ICodabixEntityResourceContainer container) => container.GetPath();

        public static string? Resolve(ICodabixEntityResourceContainer container, string key) => container.GetText(key);

        public static string? ResolveDisplayName(ICodabixEntityResourceContainer container) => container.GetText();
    }
}
