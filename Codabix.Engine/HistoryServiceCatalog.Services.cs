/*
 * Exports a single service, a new PluginService, created when the export sequence is enumerated.
 */
using System.Collections.Generic;
using Codabix;

internal sealed partial class HistoryServiceCatalog : CodabixServiceProviderBase
{
    protected override IEnumerable<ICodabixService> EnumerateExportedServices()
    {
        yield return new PluginService();
    }
}
