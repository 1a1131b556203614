/*
 * Exports a single service, a new ExchangeService, created when the export sequence is enumerated.
 */
using System.Collections.Generic;
using Codabix;

internal sealed partial class DefaultDeserializer : CodabixServiceProviderBase
{
    protected override IEnumerable<ICodabixService> EnumerateExportedServices()
    {
        yield return new ExchangeService();
    }
}
