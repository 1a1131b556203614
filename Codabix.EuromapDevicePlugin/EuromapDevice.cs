/*
 * Codabix device module for the EUROMAP protocol built over FileDeviceChannel channels. Saving
 * runs the base save first and then marks the Settings path as attached item configuration on the
 * channels. Starting runs the base start, then reports Initialized on the status.
 */
using Codabix;
using Codabix.NodeConfiguration;
using Codabix.NodeConfiguration.ContextMenu;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.Plugin;
using Codabix.EntityModel.Modules.Device;
using Codabix.Common;

/// <summary>
/// Defines the device module for EUROMAP.
/// </summary>
[CodabixEntity(
    Name = "EUROMAP Device")]
[CodabixEntityIdentifier("67ef8898-798e-485c-a485-afa4c448fdc2")]
[CodabixDevice("EUROMAP Device")]
internal sealed class EuromapDevice : CodabixDevice<FileDeviceChannel>
{
    protected override void SaveCore(CodabixEntitySaveSettings settings)
    {
        base.SaveCore(settings);

        this.Channels.SetAttachedItemConfiguration(new CodabixNodePath[] { (CodabixNodePath)"Settings" });
    }

    protected override bool StartCore()
    {
        bool result = base.StartCore();

        // Runs whatever the base start returned; that result is still passed back to the caller.
        this.Status.Update(CodabixNodeStatusCodes.Initialized, "All parameters have been read. The variables are now operational.");

        return result;
    }
}
