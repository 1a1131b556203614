using System;

namespace Codabix.EntityModel.Modules.Extension
{
    public partial class CodabixExtensionStub
    {
        public CodabixExtensionStub(Guid identifier) :
            base(identifier)
        {
        }
    }
}
