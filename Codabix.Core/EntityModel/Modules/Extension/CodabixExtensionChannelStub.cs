/*
 * Marks an extension channel as a stub through ICodabixEntityStub. ToString shows a fixed prefix
 * followed by the formatted Identifier.
 */
using System;

namespace Codabix.EntityModel.Modules.Extension
{
    public class CodabixExtensionChannelStub :
        CodabixExtensionChannel,
        ICodabixEntityStub
    {
        public override String ToString()
        {
            return aa.mo(111064669) + Identifier.ToString(aa.mo(111054109));
        }
    }
}
