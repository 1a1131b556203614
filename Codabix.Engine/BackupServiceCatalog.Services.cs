/*
 * Exports a single service, a new DeviceService, created when the export sequence is enumerated.
 */
using System.Collections.Generic;
using Codabix;

internal sealed partial class BackupServiceCatalog : CodabixServiceProviderBase
{
    protected override IEnumerable<ICodabixService> EnumerateExportedServices()
    {
        yield return new DeviceService();
    }
}
