/*
 * Base channel type for devices. It re-declares Settings, Control and Status, returning the base
 * values, to give them descriptions and the orders 10, 20 and 30, the same orders the module
 * properties use. Settings also carries a CodabixEntityTypeAttribute naming
 * CodabixDeviceChannelSettings, although the property is typed as the general
 * CodabixModuleChannelSettings.
 */
namespace Codabix.EntityModel.Modules.Device
{
    [CodabixEntityAttribute(Name = "Channel")]
    public class CodabixDeviceChannel:
        CodabixModuleChannel
    {       
        public CodabixDeviceChannel()
        {
        }

        protected CodabixDeviceChannel(Guid identifier) : base(identifier)
        {
        }

        [CodabixEntityAttribute(Order = 10,
                                Description = "Defines the different settings which apply to a device channel.")]
        [CodabixEntityTypeAttribute(typeof(CodabixDeviceChannelSettings))]
        public override CodabixModuleChannelSettings Settings
        {
            get { return base.Settings; }
        }

        [CodabixEntityAttribute(Order = 20,
                                Description = "Provides device channel control mechanism.")]
        public override CodabixModuleChannelControl Control
        {
            get { return base.Control; }
        }

        [CodabixEntityAttribute(Order = 30,
                                Description = "Provides information about the device channel status.")]
        public override CodabixModuleChannelStatus Status
        {
            get { return base.Status; }
        }
    }
}
