using System;

namespace Codabix.EntityModel.Modules.Device
{
    public partial class CodabixDeviceStub
    {
        public CodabixDeviceStub(Guid identifier) :
            base(identifier)
        {
        }
    }
}
