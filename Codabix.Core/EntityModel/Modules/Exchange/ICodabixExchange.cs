/*
 * Module whose Channels property, hiding the base one, yields CodabixExchangeChannel items.
 */
using System.Collections.Generic;

namespace Codabix.EntityModel.Modules.Exchange
{
    public interface ICodabixExchange : ICodabixModule
    {
        new IEnumerable<CodabixExchangeChannel> Channels { get; }
    }
}
