/*
 * Yields the services of the requested type from each host in its node collection, in collection
 * order. The registry is built over that same collection when the constructor runs.
 */
using System.Collections.Generic;
using Codabix;

internal sealed partial class ServiceHost : ICodabixServiceProvider
{
    private static ServiceHost instance;
    private ServiceNodeCollection hosts;
    private ServiceRegistry registry;

    private ServiceHost()
    {
        hosts = new();
        registry = new(hosts);
    }

    public IEnumerable<T> GetServices<T>() where T : ICodabixService
    {
        foreach (var host in hosts)
        {
            foreach (var service in host.GetServices<T>())
            {
                yield return service;
            }
        }
    }
}
