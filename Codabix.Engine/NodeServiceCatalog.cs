using System.Collections.Generic;
using Codabix;

internal sealed partial class NodeServiceCatalog : CodabixServiceProviderBase
{
    protected override IEnumerable<ICodabixService> EnumerateExportedServices()
    {
        yield return new NodeService();
    }
}
