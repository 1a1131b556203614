/*
 * Plugin service that enumerates providers of any type T.
 */
using System.Collections.Generic;

namespace Codabix
{
    public interface ICodabixPluginService : ICodabixService
    {
        IEnumerable<T> GetProviders<T>();
    }
}
