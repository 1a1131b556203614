/*
 * Base for service catalogs. Subclasses supply their services through EnumerateExportedServices,
 * and GetServices lazily yields each entry of the services field.
 */
using System.Collections.Generic;
using Codabix;

internal abstract partial class CodabixServiceProviderBase : ICodabixServiceHost, ICodabixServiceProvider
{
    protected abstract IEnumerable<ICodabixService> EnumerateExportedServices();

    public IEnumerable<ICodabixService> GetServices()
    {
        foreach (ICodabixService service in this.services)
        {
            yield return service;
        }
    }
}
