using System.Collections.Generic;
using Codabix;

internal sealed partial class PassThroughHandler : CodabixServiceProviderBase
{
    protected override IEnumerable<ICodabixService> EnumerateExportedServices()
    {
        yield return new ExtensionService();
    }
}
