/*
 * Enumerates services of a requested ICodabixService type.
 */
using System.Collections.Generic;

namespace Codabix
{
    public interface ICodabixServiceProvider
    {
        IEnumerable<T> GetServices<T>() where T : ICodabixService;
    }
}
