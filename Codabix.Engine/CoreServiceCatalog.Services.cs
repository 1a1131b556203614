/*
 * Exports two services, a new UserService and then a new ScriptRepository, both created lazily on
 * enumeration.
 */
using System.Collections.Generic;
using Codabix;

internal sealed partial class CoreServiceCatalog : CodabixServiceProviderBase
{
    protected override IEnumerable<ICodabixService> EnumerateExportedServices()
    {
        yield return new UserService();
        yield return new ScriptRepository();
    }
}
