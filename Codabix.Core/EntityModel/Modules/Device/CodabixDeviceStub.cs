/*
 * Device stub with stub channels. Because it implements ICodabixEntityStub,
 * CodabixModule.StartCore records an error status when it starts. Create builds one from an
 * identifier.
 */
using System;

namespace Codabix.EntityModel.Modules.Device
{
    public partial class CodabixDeviceStub:
        CodabixDevice<CodabixDeviceChannelStub>,
        ICodabixEntityStub
    {
        public static CodabixDeviceStub Create(Guid identifier)
        {
            return new CodabixDeviceStub(identifier);
        }

        public override String ToString()
        {
            return aa.mo(111064724) + Identifier.ToString(aa.mo(111054109));
        }
    }
}
