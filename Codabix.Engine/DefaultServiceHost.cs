/*
 * Exports a single service, a new InterfaceManager, created when the export sequence is
 * enumerated.
 */
using System.Collections.Generic;
using Codabix;

internal sealed partial class DefaultServiceHost : CodabixServiceProviderBase
{
    protected override IEnumerable<ICodabixService> EnumerateExportedServices()
    {
        yield return new InterfaceManager();
    }
}
