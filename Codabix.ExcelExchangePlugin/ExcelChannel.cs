/*
 * Starts, runs and stops an Excel exchange channel that moves values between Codabix nodes and a
 * workbook file. On start, the channel takes one license volume unit, loads its settings and
 * sheets under the entity write lock, and picks a workbook writer for the local drive, SFTP or
 * SCP. It then wraps that writer in an ExcelExporter and a NodeSyncChannel, starts the channel's
 * file trigger and keeps the channel in a field. Browse and both stop steps use that stored
 * channel, and StopCore gives the license unit back only if the start obtained it.
 */
using System;
using System.Collections.Generic;
using Codabix;
using System.Threading.Tasks;
using Lorvirix;
using System.IO;
using Renci.SshNet;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.ExcelExchangePlugin;
using Codabix.NodeConfiguration;

/// <summary>
/// Excel channel
/// </summary>
internal sealed partial class ExcelChannel : CodabixExchangeChannel {
    /// <summary>
    /// Filled in StartCore; isLicenseResorceAcquired records whether a unit was actually obtained,
    /// so StopCore releases only what was taken.
    /// </summary>
    private Codabix.Plugin.ICodabixPluginLicenseVolumeResourceManager? licenseResourceVolumeManager;
    private bool isLicenseResorceAcquired;
    private ICodabixEntityService? service;
    private string? channelName;
    /// <summary>
    /// Set only at the end of a successful start, after InitFileTrigger returns. It stays null
    /// before start, after a failed start or one deferred for lack of a license, and after
    /// StopCore.
    /// </summary>
    private NodeSyncChannel? accessor;

    public ICodabixEntityService? EntityService => service;

    /// <summary>
    /// Exchange settings
    /// </summary>
    [CodabixEntityType(typeof(ExcelExchangeSettings))]
    public override CodabixModuleChannelSettings? Settings => base.Settings;


    /// <summary>
    /// Sheets of the exchange
    /// </summary>
    [CodabixEntity(Order = 50)]
    public ExcelSheetCollection Sheets {
        get { return GetValue("Sheets", (ExcelSheetCollection?)null)!; }
    }


    /// <summary>
    /// Browse for the excel file
    /// </summary>
    [CodabixEntity(DisplayName = "Browse Excel File")]
    public Task Browse() {
        // The field is read once, so the null check and the call use the same instance even if
        // StopCore clears it in between.
        var acessor = this.accessor;
        if (acessor == null) {
            // Browsing a channel that has no running sync channel (not started, start failed or
            // stopped) fails here rather than doing nothing.
            throw new InvalidOperationException();
        }
        return acessor.TriggerDirectRead();
    }

    protected override bool StartCore() {
        if (!base.StartCore()) {
            return false;
        }
        Status.Update(0, "Starting");
        // A missing service throws here, before the license step and outside the try below, so it
        // is not turned into a status message.
        var service = this.service = Binding.Service!;
        if (service == null) {
            throw new ArgumentException();
        }
        this.licenseResourceVolumeManager = ExcelPlugin.Instance.GetLicenseVolumeResourceManager();
        // An Item1 greater than zero counts as success; Item2 appears only in the status text as a
        // duration in milliseconds.
        var result = this.licenseResourceVolumeManager.TryAcquireVolumeResource(1);
        var acquisitionTime = result.Item1;
        this.isLicenseResorceAcquired = acquisitionTime > 0;
        if (!this.isLicenseResorceAcquired) {
            this.Status.Update(-1, $"Retrying, lock duration exceeded {result.Item2} ms");
            // Returns true although nothing was built: the channel reports a Retrying status, and
            // accessor stays null, so Browse throws.
            return true;
        }
        try {
            // Loading the settings and sheets and building the channel happen while the write lock
            // is held; the lock is released before the status becomes Started.
            using (var locked = service.LockWrite())
            {
                Settings!.Load();
                Sheets.Load();
                channelName = Name;

                var settings = (ExcelExchangeSettings)Settings!;
                NodeServiceProvider nodeAccessor = new NodeServiceProvider(service.NodeService);

                IWorkbookStorage fileAccessor;
                IInitializable? sftpClient = null;
                // Drive needs no connection; the Sftp and Scp sources are also passed to the sync
                // channel as sftpClient. Any other storage type throws NotSupportedException,
                // which the catch below reports as a failed start.
                if (settings.StorageType == FileStorageType.Drive) {
                    fileAccessor = new LocalExcelWriter(settings.TemplateFile!, settings.SavePath!, settings.FileName!);
                } else if (settings.StorageType == FileStorageType.Sftp) {
                    var sftpSource = new SftpSource(settings.Server!, settings.Username!, ConvertPassword(settings.Password));
                    sftpClient = sftpSource;
                    fileAccessor = new ConfiguredRecord(sftpSource, settings.TemplateFile!, settings.SavePath!, settings.FileName!);
                } else if (settings.StorageType == FileStorageType.Scp) {
                    var scpSource = new ScpSource(settings.Server!, settings.Username!, ConvertPassword(settings.Password));
                    sftpClient = scpSource;
                    fileAccessor = new ScpExcelWriter(scpSource, settings.TemplateFile!, settings.SavePath!, settings.FileName!);
                } else {
                    throw new NotSupportedException("Storage type not supported");
                }

                // The same TemplateFile setting is used as a file path by the writers above and is
                // parsed here as a node query expression.
                var templateFileSource = CodabixNodeQueryExpression.Parse(settings.TemplateFile!);

                ExcelExporter exporter = new ExcelExporter(fileAccessor, templateFileSource);
                var syncChannel = new NodeSyncChannel(service.NodeService, nodeAccessor, exporter, this, sftpClient);
                syncChannel.InitFileTrigger();
                this.accessor = syncChannel;
            }
            Status.Update(1, "Started");
        }
        catch (Exception ex) when (ex.CanCatch()) {
            Status.Update(-1, "Start failed| " + ex.Message);
        }

        return true;
    }

    protected override void PrepareStopCore() {
        // The file trigger is turned off before the base stop logic runs, so no new file read
        // starts while the channel is stopping.
        accessor?.DisableFileTrigger();
        base.PrepareStopCore();
    }

    protected override bool StopCore() {

        if (this.accessor != null) {
            this.accessor.DisableRemoteMonitor();
            this.accessor = null;
        }


        if (this.isLicenseResorceAcquired) {
            // Releases the one unit taken in StartCore; the flag is false when acquisition failed,
            // so nothing is released then.
            this.licenseResourceVolumeManager!.ReleaseVolumeResource(1);

        }
        this.Status.Update(100, "Stopped channel");
        return base.StopCore();
    }

    /// <inheritdoc/>
    protected override void SaveCore(CodabixEntitySaveSettings? context) {
        base.SaveCore(context);
        // After the base save, every Sheets item is configured as an ExcelSheetEntity attached
        // under the alias root path.
        Sheets.SetAttachedItemConfiguration<ExcelSheetEntity>("Sheets", new CodabixNodePath[] { (CodabixNodePath)CodabixConstants.ALIAS_ROOT_PATH });
    }


    /// <summary>
    /// Lazy iterator: it runs only when enumerated and yields only the cells whose bound node has
    /// the Cell type, across all sheets in order.
    /// </summary>
    internal static IEnumerable<CellEntity> GetReadEntities(ExcelSheetCollection sheets) {
        foreach (var sheet in sheets) {
            foreach (var item in sheet.Cells) {
                if (item.Binding.Node.Type == CodabixNodeType.Cell) {
                    yield return item;
                }
            }
        }
    }
}
