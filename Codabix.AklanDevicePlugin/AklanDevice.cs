/*
 * Registers the device type whose channels are AklanDeviceChannel instances, and adds a channel
 * attached-item step to saving and a ready status to starting.
 */
using Codabix.AklanDevicePlugin;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;

[CodabixEntity(Name = "AKLAN Device")]
[CodabixEntityIdentifier("F395A24C-4435-44A5-8858-E3ED214FB183")]
[CodabixDevice("AKLAN Device")]
internal sealed class AklanDevice : CodabixDevice<AklanDeviceChannel>
{
    protected override void SaveCore(CodabixEntitySaveSettings saveSettings)
    {
        base.SaveCore(saveSettings);

        // Runs after the base save, applying Constants.CommunicationNodePath to the channel
        // collection.
        this.Channels.SetAttachedItemConfiguration(Constants.CommunicationNodePath);
    }

    protected override bool StartCore()
    {
        var result = base.StartCore();

        // Set whatever base.StartCore returned; that result is passed back unchanged.
        Status.Update(progress: 100, message: "Ready.");
        return result;
    }
}
