/*
 * Marks an exchange channel as a stub through ICodabixEntityStub. ToString shows a fixed prefix
 * followed by the formatted Identifier.
 */
using System;

namespace Codabix.EntityModel.Modules.Exchange
{
    public class CodabixExchangeChannelStub :
        CodabixExchangeChannel,
        ICodabixEntityStub
    {
        public override String ToString()
        {
            return aa.mo(111064704) + Identifier.ToString(aa.mo(111054109));
        }
    }
}
