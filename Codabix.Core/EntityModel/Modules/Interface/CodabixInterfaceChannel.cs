/*
 * Channel entity for interface modules, which re-exposes control, settings and status with
 * descriptions and an order of 20, 10 and 30.
 */
using Codabix.EntityModel.Schema;

namespace Codabix.EntityModel.Modules.Interface
{
    [CodabixEntity(Name = "Channel")]

    public class CodabixInterfaceChannel : CodabixModuleChannel
    {
        [CodabixEntity(Description = "Provides interface channel control mechanism.", Order = 20)]
        public override CodabixModuleChannelControl Control => base.Control;

        /// <summary>
        /// The schema records settings as CodabixInterfaceChannelSettings, although the property is
        /// typed as the base class.
        /// </summary>
        [CodabixEntity(Description = "Defines the different settings which apply to a interface channel.", Order = 10)]
        [CodabixEntityType(typeof(CodabixInterfaceChannelSettings))]
        public override CodabixModuleChannelSettings Settings => base.Settings;

        [CodabixEntity(Description = "Provides information about the interface channel status.", Order = 30)]
        public override CodabixModuleChannelStatus Status => base.Status;
    }
}
