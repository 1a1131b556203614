/*
 * Marks a device channel as a stub through ICodabixEntityStub. ToString shows a fixed prefix
 * followed by the formatted Identifier.
 */
using System;

namespace Codabix.EntityModel.Modules.Device
{
    public class CodabixDeviceChannelStub :
        CodabixDeviceChannel,
        ICodabixEntityStub
    {
        public override String ToString()
        {
            return aa.mo(111064767) + Identifier.ToString(aa.mo(111054109));
        }
    }
}
