using System.Collections.Generic;
using Codabix;

internal sealed class AlternateHandler : CodabixServiceProviderBase
{
    protected override IEnumerable<ICodabixService> EnumerateExportedServices()
    {
        yield return HttpRouteRegistry.Create();
    }
}
