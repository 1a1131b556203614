/*
 * Yields the resource managers of a container chain. The root ancestor's managers come first and
 * the given container's come last. Null entries are skipped.
 */
using System.Collections.Generic;
using System.Resources;
using Codabix.EntityModel;

namespace Codabix.Core.Utilities
{
    internal static class ResourceManagerLookup
    {
        internal static IEnumerable<ResourceManager> GetResourceManagers(ICodabixEntityResourceContainer container)
        {
            ICodabixEntityResourceContainer parent = container.Parent;
            // The recursion stops at the first container whose Parent is null.
            if (parent != null)
            {
                foreach (ResourceManager manager in GetResourceManagers(parent))
                    yield return manager;
            }

            foreach (ResourceManager manager in container.GetManagers())
            {
                // The same filter drops null managers from every ancestor, because each ancestor
                // is handled by this same loop.
                if (manager != null)
                    yield return manager;
            }
        }
    }
}
