/*
 * Registers the H1 device type. Its channels are configured through an attached host IP address
 * item, and it reports a fixed ready status once started.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration;
using Codabix.Plugin;
using Lorvirix;

[CodabixDevice("H1 Device")]
[CodabixEntity(Name = "H1 Device")]
[CodabixEntityIdentifier("716E5A09-FB49-4B66-B770-A1059F35FC0B")]
internal sealed class H1Device : CodabixDevice<H1DeviceChannel>
{
    protected override void SaveCore(CodabixEntitySaveSettings settings)
    {
        base.SaveCore(settings);
        base.Channels.SetAttachedItemConfiguration(new[] { (CodabixNodePath)@"Reference/Host/Device/IPAddress" });
    }

    protected override bool StartCore()
    {
        bool result = base.StartCore();
        // This status is set whatever base.StartCore returned.
        base.Status.Update(100, "Ready|TCP:102");
        return result;
    }
}
