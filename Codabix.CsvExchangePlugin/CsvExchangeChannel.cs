/*
 * Runs one CSV exchange channel. StartCore acquires a license volume unit, then, under the entity
 * service's write lock, loads settings, triggers and columns. It picks a local, SFTP or SCP
 * storage, builds a CsvFileWriter with one column object per bound node, and wraps each trigger
 * with its ordered actions. It hands all of this to a CsvFileServerSync, which it starts and keeps
 * until StopCore exits it and returns the license unit. Errors in the build step become an error
 * status instead of failing the start, so StartCore can return true while nothing is running.
 */
using Codabix;
using Codabix.CsvExchangePlugin;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Exchange;
using Codabix.NodeConfiguration;
using Codabix.Plugin;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Lorvirix;

internal sealed partial class CsvExchangeChannel : CodabixExchangeChannel
{
    /// <summary>
    /// Re-declares the base Settings only to tie it to CsvChannelSettings for the entity model;
    /// StartCore relies on that when it casts.
    /// </summary>
    [CodabixEntityType(typeof(CsvChannelSettings))]
    public override CodabixModuleChannelSettings Settings => base.Settings;

    [CodabixEntity(Order = 40)]
    public CsvExchangeTriggerCollection Triggers => this.GetValue<CsvExchangeTriggerCollection>(nameof(Triggers));

    [CodabixEntity(Order = 50)]
    public CsvExchangeColumnCollection Columns => this.GetValue<CsvExchangeColumnCollection>(nameof(Columns));

    /// <summary>
    /// Set in StartCore; volumeResourceValid records whether a unit was actually acquired, so
    /// StopCore releases only what it holds.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICodabixPluginLicenseVolumeResourceManager volumeResourceManager;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool volumeResourceValid;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ICodabixEntityService EntityService;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string name_;

    /// <summary>
    /// Non-null only after a complete build; StopCore uses that to decide whether there is anything
    /// to exit.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CsvFileServerSync exchange;

    protected override bool StartCore()
    {
        if (!base.StartCore())
        {
            return false;
        }

        Status.Update(0, "Initializing");

        {
            var service = Binding.Service;
            // This throw sits outside the try block below, so it propagates to the caller instead
            // of becoming an error status, and it happens before any license unit is taken.
            if (service == null) { throw new ArgumentException(); }

            EntityService = service;
        }

        volumeResourceManager = CsvPlugin.GetActiveInstance().GetLicenseVolumeResourceManager();

        {
            var (allocationSuccess, allocatedVolume) = volumeResourceManager.TryAcquireVolumeResource(1);

            // A positive first element means success; on failure the second element goes into the
            // status message.
            volumeResourceValid = allocationSuccess > 0;

            if (!volumeResourceValid)
            {
                Status.Update(-1, $"Waiting for license volume resources: {allocatedVolume}");
                // Returns true with a negative status, so the channel counts as started but builds
                // nothing until it is restarted.
                return true;
            }
        }

        try
        {
            // Loading and building all happen under one write lock, so no other writer changes the
            // entities between the three loads and the construction of the sync objects.
            using (EntityService.LockWrite())
            {
                Settings.Load();
                Triggers.Load();
                Columns.Load();

                name_ = Name;

                var settings = (CsvChannelSettings)Settings;

                var syncMode = settings.SyncMode;

                var transferer = new NodeServiceHolder(EntityService.NodeService);

                IObservableItem storage;

                IScopedResource syncTransferer = null;

                // Each branch yields two views: syncTransferer is the scoped resource handed to
                // the sync object, and storage is the observable file source for the writer. Any
                // other storage type aborts the build.
                if (settings.StorageType == FileStorageType.Local)
                {
                    var localStorage = new FileWatcherHost(settings.SyncInterval);

                    syncTransferer = localStorage;

                    storage = new FileWatchHandler(localStorage);
                }
                else if (settings.StorageType == FileStorageType.Sftp)
                {
                    var sftpClient = new SftpConnectionSettings(settings.Server, settings.Username, TryGetPassword(settings.Password));

                    syncTransferer = sftpClient;

                    storage = new SftpConnectionWorker(sftpClient, settings.SyncInterval);
                }
                else if (settings.StorageType == FileStorageType.Scp)
                {
                    var scpClient = new ScpConnection(settings.Server, settings.Username, TryGetPassword(settings.Password));

                    syncTransferer = scpClient;

                    storage = new ScpStorage(scpClient, settings.SyncInterval);
                }
                else
                {
                    throw new NotSupportedException("Storage type not supported");
                }

                // Null fails too, since null?.Length is null and not 1; "," passes, while "" or
                // ";;" throw and end in an error status.
                if (settings.ColumnSeparator?.Length != 1)
                {
                    throw new ArgumentException("Invalid column separator character");
                }

                var columnSeparator = settings.ColumnSeparator[0];

                // FilePath is parsed as a node query expression rather than used as a literal
                // path.
                var fileQueryExpression = CodabixNodeQueryExpression.Parse(settings.FilePath);

                var provider = new CsvFileWriter(
                    storage,
                    fileQueryExpression,
                    settings.HasHeader,
                    columnSeparator);

                // Indices follow ColumnsFlat's depth-first order. With bound node A, and B and C
                // nested under it, A gets 0, B gets 1 and C gets 2; entries that ColumnsFlat skips
                // take no index.
                var columnIndex = 0;

                foreach (var column in ColumnsFlat(Columns))
                {
                    var columnName = column.Binding.Node;

                    // Header text falls back to the node name when no display name is set.
                    var columnDisplayName = !string.IsNullOrEmpty(columnName.DisplayName) ? columnName.DisplayName : columnName.Name;

                    // Two reserved names produce timestamp columns instead of value columns. Each
                    // is allowed in only one sync direction, and a mismatch throws, ending the
                    // whole start in an error status.
                    if (columnName.Name == "Timestamp:Creation")
                    {
                        if (syncMode != FileSyncMode.FileToSystem)
                        {
                            throw new ArgumentException($"Invalid file sync mode, must be {FileSyncMode.FileToSystem}");
                        }

                        provider.GetColumns().Add(
                            new TimestampColumn(
                                columnIndex,
                                columnDisplayName,
                                TimestampKind.CreationTimestamp,
                                columnName.Format));
                    }
                    else if (columnName.Name == "Timestamp:Trigger")
                    {
                        if (syncMode != FileSyncMode.SystemToFile)
                        {
                            throw new ArgumentException($"Invalid file sync mode, must be {FileSyncMode.SystemToFile}");
                        }

                        provider.GetColumns().Add(
                            new TimestampColumn(
                                columnIndex,
                                columnDisplayName,
                                TimestampKind.TriggerTimestamp,
                                columnName.Format));
                    }
                    else
                    {
                        // Only DateTime and TimeSpan nodes get a time kind; every other value type
                        // leaves it null.
                        TimeValueKind? valueType = null;

                        if (columnName.ValueType.TypeCode == CodabixTypeCode.DateTime)
                        {
                            valueType = TimeValueKind.DateTime;
                        }
                        else if (columnName.ValueType.TypeCode == CodabixTypeCode.TimeSpan)
                        {
                            valueType = TimeValueKind.TimeSpan;
                        }

                        provider.GetColumns().Add(
                            new NodeChannelSettings(
                                columnIndex,
                                columnDisplayName,
                                columnName,
                                valueType,
                                columnName.Format));
                    }

                    columnIndex++;
                }

                List<NodeOperationBase> triggers = new();

                foreach (CsvTriggerEntity trigger in Triggers)
                {
                    // The target node is looked up for every trigger and throws when missing, even
                    // for interval triggers, which do not use it.
                    var triggerTargetNode = trigger.Binding.Node.FindNode("Node", CodabixFindNodeOptions.ThrowIfNotFound);

                    ActionBag bag;
                    // Actions are appended in a fixed order (before-read, after-read,
                    // before-write, after-write), each tagged with its time, and all four calls
                    // fill the same list.
                    bag.actions = new List<(CsvExchangeActionTime Time, ICodabixNode Node, object Value)>();

                    AddActions(trigger.BeforeReadActions, CsvExchangeActionTime.BeforeRead, ref bag);
                    AddActions(trigger.AfterReadActions, CsvExchangeActionTime.AfterRead, ref bag);
                    AddActions(trigger.BeforeWriteActions, CsvExchangeActionTime.BeforeWrite, ref bag);
                    AddActions(trigger.AfterWriteActions, CsvExchangeActionTime.AfterWrite, ref bag);

                    NodeOperationBase activeTrigger;

                    // Interval triggers get the node service and the configured interval instead
                    // of the target node. Value-change and command triggers bind to the target
                    // node, and command triggers also receive trigger.Value to compare against.
                    if (trigger.Condition == TriggerType.Interval)
                    {
                        activeTrigger = new LockedNodeWatcher(
                            EntityService.NodeService,
                            trigger.Interval,
                            bag.actions);
                    }
                    else if (trigger.Condition == TriggerType.ValueChange)
                    {
                        activeTrigger = new NodeSubscriber(
                            triggerTargetNode,
                            bag.actions);
                    }
                    else if (trigger.Condition == TriggerType.Command)
                    {
                        activeTrigger = new ValueMatchTrigger(
                            triggerTargetNode,
                            trigger.Value,
                            bag.actions);
                    }
                    else
                    {
                        throw new InvalidOperationException("Unknown trigger type");
                    }

                    // Keep track of the active trigger

                    triggers.Add(activeTrigger);
                }

                // A null move target stays null instead of being parsed.
                var beforeSyncMoveTo = settings.SyncActions.BeforeSyncMoveTo == null ?
                    null : CodabixNodeQueryExpression.Parse(settings.SyncActions.BeforeSyncMoveTo);

                var afterSyncMoveTo = settings.SyncActions.AfterSyncMoveTo == null ?
                    null : CodabixNodeQueryExpression.Parse(settings.SyncActions.AfterSyncMoveTo);

                // The enum casts here and in EnableMode map by underlying numeric value, so the
                // settings enums and the sync enums must keep matching values.
                var exchange = new CsvFileServerSync(
                    EntityService.NodeService,
                    transferer,
                    provider,
                    (CsvFileServerSyncAction)settings.SyncActions.BeforeSync,
                    beforeSyncMoveTo,
                    (CsvFileServerSyncAction)settings.SyncActions.AfterSync,
                    afterSyncMoveTo,
                    syncTransferer,
                    triggers);

                // Mode and the FileChanged trigger are set before Start is called.
                exchange.EnableMode((CsvFileServerSyncMode)settings.SyncMode);

                exchange.EnableTrigger(CsvFileServerSyncTrigger.FileChanged);

                // Start the transfer

                exchange.Start();

                // Keep track of the transfer instance

                this.exchange = exchange;
            }

            // Reached only when every step succeeded, after the write lock has been released.
            Status.Update(1, "Running");
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            // Any catchable build error, such as a bad separator or a timestamp column in the
            // wrong sync mode, lands here. An acquired license unit stays held until StopCore.
            Status.Update(-1, "Error: " + ex.Message);
        }

        return true;
    }

    private struct ActionBag
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public List<(CsvExchangeActionTime Time, ICodabixNode Node, object Value)> actions;
    }

    /// <summary>
    /// Walks the column tree depth-first, yielding an entry whose bound node type is Node before
    /// its descendants. Entries of other types are not yielded, but their children are still
    /// visited.
    /// </summary>
    private static IEnumerable<BoundEntity> ColumnsFlat(CsvExchangeColumnCollection actions)
    {
        foreach (var action in actions)
        {
            if (action.Binding.Node.Type == NodeType.Node)
            {
                yield return action;
            }

            foreach (var subAction in ColumnsFlat(action))
            {
                yield return subAction;
            }
        }
    }

    protected override void PrepareStopCore()
    {
        base.PrepareStopCore();
    }

    /// <summary>
    /// exchange is cleared after Exit so a second stop does not exit it again.
    /// </summary>
    protected override bool StopCore()
    {
        if (exchange != null)
        {
            exchange.Exit();
            exchange = null;
        }

        // Releases the one unit only when StartCore acquired it; a start that is still waiting for
        // license volume holds nothing.
        if (volumeResourceValid)
        {
            volumeResourceManager.ReleaseVolumeResource(1);
        }

        Status.Update(100, "Stopped");

        return base.StopCore();
    }

    protected override void SaveCore(CodabixEntitySaveSettings settings)
    {
        // Runs after the base save, so the trigger relation configuration is rewritten on each
        // save. Two of its entries carry the same Timestamp:Creation and Timestamp:Trigger names
        // that StartCore treats as reserved columns.
        base.SaveCore(settings);

        Triggers.SetAttachedItemConfiguration("Codabix-CsvExchangePlugin-TriggerRelation", "<line_start>~This", "<line_start>~Timestamp:Creation", "<line_start>~Timestamp:Trigger");
    }
}
