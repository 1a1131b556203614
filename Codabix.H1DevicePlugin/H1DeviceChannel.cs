/*
 * Reserves one license volume unit when the channel starts and gives it back when it stops. If no
 * unit could be acquired, the channel passes the available volume to its worker as a restriction.
 */
using System.Diagnostics;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Device;
using Codabix.H1DevicePlugin;
using Codabix.Plugin;
using Lorvirix;

internal sealed class H1DeviceChannel : CodabixBasicDeviceChannel<H1Request, ModuleVariable, (ChannelHost, ChannelHost)?>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICodabixPluginLicenseVolumeResourceManager licenseManager;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool licenseAcquired;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long volumeRestriction;

    [CodabixEntityType(typeof(AdapterChannelSettings))]
    public override CodabixModuleChannelSettings Settings => base.Settings;

    protected override CodabixBasicChannelWorker<H1Request, ModuleVariable, (ChannelHost, ChannelHost)?> CreateChannelWorker()
    {
        // Null means no restriction; otherwise the worker gets the available volume seen at start.
        return new H1ChannelWorker(this, licenseAcquired ? null : volumeRestriction);
    }

    protected override bool StartCore()
    {
        licenseManager = H1Plugin.GetInstance().GetLicenseVolumeResourceManager();
        (long acquired, long available) = licenseManager.TryAcquireVolumeResource(1L);
        // An acquired count above zero means the unit was granted. The available count is kept for
        // the case where it was not.
        licenseAcquired = acquired > 0L;
        volumeRestriction = available;
        bool result = base.StartCore();
        // A failed start gives back the unit it acquired. StopCore likewise releases the unit only
        // after a successful stop.
        if (licenseAcquired && !result)
        {
            licenseManager.ReleaseVolumeResource(1L);
        }
        return result;
    }

    protected override bool StopCore()
    {
        bool x = base.StopCore();
        if (this.licenseAcquired && x)
        {
            this.licenseManager.ReleaseVolumeResource(1);
        }
        return x;
    }
}
