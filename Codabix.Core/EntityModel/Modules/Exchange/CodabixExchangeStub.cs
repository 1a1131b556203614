/*
 * Exchange stub with stub channels. Because it implements ICodabixEntityStub,
 * CodabixModule.StartCore records an error status when it starts. Create builds one from an
 * identifier.
 */
using System;

namespace Codabix.EntityModel.Modules.Exchange
{
    public partial class CodabixExchangeStub :    
        CodabixExchange<CodabixExchangeChannelStub>,
        ICodabixEntityStub
    {
        public static CodabixExchangeStub Create(Guid identifier)
        {
            return new CodabixExchangeStub(identifier);
        }

        public override String ToString()
        {
            return aa.mo(111064675) + Identifier.ToString(aa.mo(111054109));
        }
    }
}
