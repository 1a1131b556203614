using System.Collections.Generic;
using Codabix;

internal sealed class HistoryServiceCatalog : CodabixServiceProviderBase
{
    protected override IEnumerable<ICodabixService> EnumerateExportedServices()
    {
        yield return new PluginService();
    }
}
