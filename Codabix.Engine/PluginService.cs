/*
 * Forwards each typed provider lookup straight to CodabixPluginManager.GetProviders.
 */
using System.Collections.Generic;
using Codabix;
using Codabix.Plugin;

internal sealed class PluginService : ICodabixPluginService
{
    public IEnumerable<T> GetProviders<T>()
    {
        return CodabixPluginManager.GetProviders<T>();
    }
}
