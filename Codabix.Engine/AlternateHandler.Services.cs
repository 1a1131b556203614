/*
 * Exports a single service, built by HttpRouteRegistry.Create when the export sequence is
 * enumerated.
 */
using System.Collections.Generic;
using Codabix;

internal sealed partial class AlternateHandler : CodabixServiceProviderBase
{
    protected override IEnumerable<ICodabixService> EnumerateExportedServices()
    {
        yield return HttpRouteRegistry.Create();
    }
}
