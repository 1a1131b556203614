/*
 * Base channel type for extensions. It re-declares Control, Settings and Status, returning the
 * base values, to add descriptions and the orders 20, 10 and 30. Settings also carries a
 * CodabixEntityTypeAttribute naming CodabixExtensionChannelSettings, while the property stays
 * typed as CodabixModuleChannelSettings.
 */
namespace Codabix.EntityModel.Modules.Extension
{
    [CodabixEntityAttribute(Name = "Channel")]
    public class CodabixExtensionChannel : CodabixModuleChannel
    {
        [CodabixEntityAttribute(Order = 20,
                                Description = "Provides extension channel control mechanism.")]
        public override CodabixModuleChannelControl Control
        {
            get { return base.Control; }
        }

        [CodabixEntityAttribute(Order = 10,
                                Description = "Defines the different settings which apply to a extension channel.")]
        [CodabixEntityTypeAttribute(typeof(CodabixExtensionChannelSettings))]
        public override CodabixModuleChannelSettings Settings
        {
            get { return base.Settings; }
        }

        [CodabixEntityAttribute(Order = 30,
                                Description = "Provides information about the extension channel status.")]
        public override CodabixModuleChannelStatus Status
        {
            get { return base.Status; }
        }
    }
}
