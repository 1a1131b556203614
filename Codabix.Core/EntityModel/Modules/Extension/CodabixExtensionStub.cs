/*
 * Extension stub with stub channels. Because it implements ICodabixEntityStub,
 * CodabixModule.StartCore records an error status when it starts. Create builds one from an
 * identifier.
 */
using System;

namespace Codabix.EntityModel.Modules.Extension
{
    public partial class CodabixExtensionStub :
        CodabixExtension<CodabixExtensionChannelStub>,
        ICodabixEntityStub
    {
        public static CodabixExtensionStub Create(Guid identifier)
        {
            return new CodabixExtensionStub(identifier);
        }

        public override String ToString()
        {
            return aa.mo(111064639) + Identifier.ToString(aa.mo(111054109));
        }
    }
}
