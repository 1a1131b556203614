using System;

namespace Codabix.EntityModel.Modules.Interface
{
    public partial class CodabixInterfaceStub
    {
        public CodabixInterfaceStub(Guid identifier) : base(identifier)
        {
        }
    }
}
