/*
 * Defines the device entity that owns the channels. After each save, it points them at a fixed
 * root node path taken from the channel settings.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;

[CodabixDeviceAttribute("Sinumerik Device")]
[CodabixEntity(Name = "Sinumerik Device")]
[CodabixEntityIdentifier("02348DBD-881D-485B-9749-E7DB29A67C24")]
internal sealed class SinumerikDevice : CodabixDevice<SinumerikChannel>
{
    protected override void SaveCore(CodabixEntitySaveSettings settings)
    {
        base.SaveCore(settings);
        Channels.SetAttachedItemConfiguration((CodabixNodePath)SinumerikChannelSettings.DeviceRootItemName);
    }
    
    protected override bool StartCore()
    {
        bool startResult = base.StartCore();
        // Status is reported after the base start runs, and the base result is passed back
        // unchanged.
        Status.Update(100, "Configured & Started Device");
        return startResult;
    }
}
