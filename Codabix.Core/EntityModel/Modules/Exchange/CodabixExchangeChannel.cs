/*
 * Base channel type for exchanges. It re-declares Control, Settings and Status, returning the base
 * values, to add descriptions and the orders 20, 10 and 30. Settings also carries a
 * CodabixEntityTypeAttribute naming CodabixExchangeChannelSettings, while the property stays typed
 * as CodabixModuleChannelSettings.
 */
namespace Codabix.EntityModel.Modules.Exchange
{
    [CodabixEntityAttribute(Name = "Channel")]
    public class CodabixExchangeChannel : CodabixModuleChannel
    {
        [CodabixEntityAttribute(Order = 20,
                                Description = "Provides exchange channel control mechanism.")]
        public override CodabixModuleChannelControl Control
        {
            get { return base.Control; }
        }

        [CodabixEntityAttribute(Order = 10,
                                Description = "Defines the different settings which apply to a exchange channel.")]
        [CodabixEntityTypeAttribute(typeof(CodabixExchangeChannelSettings))]
        public override CodabixModuleChannelSettings Settings
        {
            get { return base.Settings; }
        }

        [CodabixEntityAttribute(Order = 30,
                                Description = "Provides information about the exchange channel status.")]
        public override CodabixModuleChannelStatus Status
        {
            get { return base.Status; }
        }
    }
}
