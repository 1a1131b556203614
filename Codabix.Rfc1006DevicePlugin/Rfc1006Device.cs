/*
 * Defines the device entity whose channels are Rfc1006Channel. Saving also sets one fixed node
 * path as the channels' attached item configuration, and starting reports status 100 whatever
 * base.StartCore returns, then passes that result on.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;

namespace Codabix.Rfc1006DevicePlugin
{
    [CodabixEntityIdentifier("873061BF-D6E9-45D2-84B6-935FE375D6B1")]
    [CodabixEntity(Name = "RFC-1006 Device")]
    [CodabixDevice("RFC-1006 Device")]
    sealed class Rfc1006Device : CodabixDevice<Rfc1006Channel>
    {
        protected override void SaveCore(CodabixEntitySaveSettings settings)
        {
            base.SaveCore(settings);
            Channels.SetAttachedItemConfiguration(new CodabixNodePath[] { (CodabixNodePath)StringTable.eg(1046594981) });
        }

        protected override bool StartCore()
        {
            var started = base.StartCore();
            Status.Update(100, StringTable.eg(1046594994));
            return started;
        }
    }
}
