/*
 * Channel that tries to acquire one unit of license volume from the plugin's license manager when
 * it starts, and passes the outcome to the worker it creates. If the first acquisition result is
 * positive, the unit stays held until a successful stop, and the worker gets no byte limit.
 * Otherwise the second result becomes the worker's byte limit. Both fields are assigned before
 * base.StartCore runs, so they are in place when CreateChannelWorker reads them.
 */
using Codabix.AllenBradleyDevicePlugin;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Device;
using Codabix.EntityModel.Modules.Variables;
using Codabix.EntityModel.Services;
using Codabix.Plugin;
using System.Collections.Concurrent;
using System.Buffers;

internal sealed class AllenBradleyChannel : CodabixBasicDeviceChannel<AllenBradleyModule, ModuleVariable, PlcTagManager>
{
    private ICodabixPluginLicenseVolumeResourceManager licenseVolumeResourceManager;

    private bool reduceLicenseUtilization;

    private long licenseVolume2;

    [CodabixEntityType(typeof(AllenBradleyChannelSettings))]
    public override CodabixModuleChannelSettings Settings => base.Settings;

    protected override bool StartCore()
    {
        licenseVolumeResourceManager = Plugin.GetInstance().GetLicenseVolumeResourceManager();
        var (v, v2) = licenseVolumeResourceManager.TryAcquireVolumeResource(1L);

        var flag = v > 0L;
        licenseVolume2 = v2;
        reduceLicenseUtilization = flag;
        var flag2 = base.StartCore();
        // Give the unit back only when it was acquired and the base start failed, so a channel
        // that never ran does not keep it.
        if (reduceLicenseUtilization && !flag2)
        {
            licenseVolumeResourceManager.ReleaseVolumeResource(1L);
        }

        return flag2;
    }

    protected override bool StopCore()
    {
        var flag = base.StopCore();
        // The release happens only after a successful stop, which balances the acquisition in
        // StartCore.
        if (reduceLicenseUtilization && flag)
        {
            licenseVolumeResourceManager.ReleaseVolumeResource(1L);
        }

        return flag;
    }

    protected override CodabixBasicChannelWorker<AllenBradleyModule, ModuleVariable, PlcTagManager> CreateChannelWorker()
    {
        var v = this;
        long? maximumDataTransferrableBytes;
        if (!reduceLicenseUtilization)
        {
            maximumDataTransferrableBytes = licenseVolume2;
        }
        else
        {
            maximumDataTransferrableBytes = null;
        }

        return new AllenBradleyChannelWorker(v, maximumDataTransferrableBytes);
    }
}
