using System;

namespace Codabix.EntityModel.Modules.Exchange
{
    public partial class CodabixExchangeStub
    {
        public CodabixExchangeStub(Guid identifier) :
            base(identifier)
        {
        }
    }
}
