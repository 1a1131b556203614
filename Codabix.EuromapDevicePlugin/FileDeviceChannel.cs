/*
 * Device channel that exposes parameters, reports and events as entity properties. Its callable
 * methods browse and transfer files by forwarding to the channel's worker. Start takes one license
 * volume unit before the base start. The worker receives a volume limit only when no unit was
 * obtained, and a successful stop returns the unit. Every callable method throws
 * InvalidOperationException when no worker exists.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.Plugin;

internal sealed class FileDeviceChannel : CodabixBasicDeviceChannel<DeviceRequest, DeviceVariable, EuromapDeviceWorker.ConnectionSettings>
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICodabixPluginLicenseVolumeResourceManager licenseManager;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool volumeAcquired;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long volumeLimit;

    [CodabixEntityType(typeof(EuromapDeviceSettings))]
    public override CodabixModuleChannelSettings Settings => base.Settings;

    [CodabixEntity(Name = "Parameters")]
    public override DeviceRequest Variables => base.GetValue<DeviceRequest>(TextLookup.yg(-715692833));

    [CodabixEntity(Order = 50)]
    public ReportSet Reports => base.GetValue<ReportSet>((TextLookup.yg(-715692850)));

    [CodabixEntity(Order = 60)]
    public ModuleEvents Events => base.GetValue<ModuleEvents>(TextLookup.yg(-715692872));

    /// <summary>
    /// Null when the base class has no worker. The methods below turn that into
    /// InvalidOperationException.
    /// </summary>
    public EuromapDeviceWorker Worker => (EuromapDeviceWorker)base.Worker;

    [CodabixEntity]
    public Task Browse() => (this.Worker ?? throw new InvalidOperationException(TextLookup.yg(-715690581))).RunRequestAsync(null);

    [CodabixEntity]
    public Task UploadFile([CodabixEntity] string DataSet, [CodabixEntity] string FilePath)
    {
        var worker = this.Worker ?? throw new InvalidOperationException(TextLookup.yg(-715690581));

        // A null or empty DataSet becomes the same looked-up default in all four transfer methods.
        if (string.IsNullOrEmpty(DataSet))
            DataSet = TextLookup.yg(-715692820);
        // Each request gets a fresh job name from the worker.
        return worker.RunRequestAsync(new UploadRequest(EuromapDeviceWorker.CreateJobName(), FilePath, DataSet));
    }

    [CodabixEntity]
    public Task DownloadFile([CodabixEntity] string DataSet, [CodabixEntity] string FilePath)
    {
        var worker = this.Worker ?? throw new InvalidOperationException(TextLookup.yg(-715690581));

        if (string.IsNullOrEmpty(DataSet))
            DataSet = TextLookup.yg(-715692820);
        return worker.RunRequestAsync(new DownloadRequest(EuromapDeviceWorker.CreateJobName(), FilePath, DataSet));
    }

    [CodabixEntity]
    public Task Download([CodabixEntity] string DataSet, [CodabixEntity] CodabixBlob Content)
    {
        var worker = this.Worker ?? throw new InvalidOperationException(TextLookup.yg(-715690581));

        if (string.IsNullOrEmpty(DataSet))
            DataSet = TextLookup.yg(-715692820);
        // Hands the caller's blob memory directly to the worker.
        return worker.DownloadAsync(DataSet, Content.Memory);
    }

    [CodabixEntity]
    public async Task Upload([CodabixEntity] string DataSet, [CodabixEntity] CodabixEntityMethodOutputParameterValue<CodabixBlob> Content)
    {
        var worker = this.Worker ?? throw new InvalidOperationException(TextLookup.yg(-715690581));

        if (string.IsNullOrEmpty(DataSet))
            DataSet = TextLookup.yg(-715692820);
        // Awaits the worker's result and returns it as a new blob through the output parameter.
        Content.Value = new CodabixBlob(await worker.UploadAsync(DataSet));
    }

    /// <summary>
    /// Worked example: if the acquire call returns (1, 5), the worker gets null; if it returns (0,
    /// 5), the worker gets a limit of 5.
    /// </summary>
    protected override CodabixBasicChannelWorker<DeviceRequest, DeviceVariable, EuromapDeviceWorker.ConnectionSettings> CreateChannelWorker() => new EuromapDeviceWorker(this, this.volumeAcquired ? null : volumeLimit);
    protected override bool StartCore()
    {
        this.licenseManager = Codabix.EuromapDevicePlugin.Plugin.Current.GetLicenseVolumeResourceManager();
        // Asks for exactly one unit on every start.
        var (acquiredVolume, limit) = this.licenseManager.TryAcquireVolumeResource(1L);

        this.volumeAcquired = acquiredVolume > 0L;
        this.volumeLimit = limit;
        var started = base.StartCore();

        // A failed base start gives back the unit it just took, so the channel holds no volume
        // after a failed start.
        if (this.volumeAcquired && !started)
            this.licenseManager.ReleaseVolumeResource(1L);

        return started;
    }

    protected override bool StopCore()
    {
        bool is_stopped = base.StopCore();

        // The unit is released only when the base stop reports success. After a failed stop it
        // stays held.
        if (this.volumeAcquired && is_stopped)
            this.licenseManager.ReleaseVolumeResource(1L);
        return is_stopped;
    }
}
