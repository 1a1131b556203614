using System.Collections.Generic;
using Codabix;

internal sealed class BackupServiceCatalog : CodabixServiceProviderBase
{
    protected override IEnumerable<ICodabixService> EnumerateExportedServices()
    {
        yield return new DeviceService();
    }
}
