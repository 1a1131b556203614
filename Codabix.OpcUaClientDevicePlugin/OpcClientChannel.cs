/*
 * A device channel for an OPC UA client. On start it loads its settings under a write lock and
 * tries to acquire one license volume unit. It then starts either a simulation worker or an
 * OpcUaNodeMonitor, depending on the IsSimulation setting. On stop it stops and clears whichever
 * worker exists, releases the license unit only if one was acquired, and reports STOPPED. Browse
 * reads the current ChannelWorker and resolves an optional node ID beneath ChannelLoadNode before
 * delegating to the worker. Both worker fields are volatile because start/stop and browse calls
 * read and replace them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Device;
using Codabix.NodeConfiguration.ContextMenu;
using Codabix.OpcUa.ClientDevicePlugin;
using Codabix.Plugin;
using Opc.UaFx;
using Opc.UaFx.Client;

#nullable enable

internal sealed partial class OpcClientChannel
    : CodabixDeviceChannel,
      ICodabixBasicChannel<OpcClientDeviceChannelVariables, EntityTypeModuleVariable>
{
    /// <summary>
    /// Wraps the base entity status; StartCore and StopCore report CONNECTING (0) and STOPPED (100)
    /// through it.
    /// </summary>
    private readonly StatusTracker StatusLog;

    /// <summary>
    /// Both context menu actions share RunConditionsActionAsync and differ only in the boolean
    /// passed first: false here, true for CreateConditionsAction.
    /// </summary>
    private readonly CodabixContextMenuAction RefreshConditionsAction;

    private readonly CodabixContextMenuAction CreateConditionsAction;

    private readonly BrowseCommand BrowseNodesCommand;

    private ICodabixNodeService? ChannelService
        = null;

    /// <summary>
    /// Browse searches recursively from this node, and maps a lookup that returns this node itself
    /// to null.
    /// </summary>
    private volatile ICodabixNode ChannelLoadNode
        = null!;

    private ICodabixNode Node
        = null!;

    /// <summary>
    /// Set only by StartCore when simulation is off and cleared by StopCore; Browse reads it once
    /// into a local so a concurrent stop cannot null it mid-call.
    /// </summary>
    private volatile OpcUaNodeMonitor? ChannelWorker
        = null;

    private volatile CodabixSimulationChannelWorker<OpcClientDeviceChannelVariables, EntityTypeModuleVariable, object>? ChannelSimulationWorker
        = null;

    private ICodabixPluginLicenseVolumeResourceManager LicenseManager
        = null!;

    /// <summary>
    /// Records whether StartCore got a license unit, so StopCore releases one only in that case.
    /// </summary>
    private bool IsLicenseAcquired
        = false;

    public OpcClientChannel(Guid guid)
        : base(guid)
    {
        this.StatusLog = new StatusTracker((CodabixEntityStatus)this.Status);

        this.RefreshConditionsAction = new DelegateContextMenuAction(
            false,
            RunConditionsActionAsync
        );

        this.CreateConditionsAction = new DelegateContextMenuAction(
            true,
            RunConditionsActionAsync
        );

        this.BrowseNodesCommand = new BrowseCommand(this);

        // These handlers track later binding changes; StartCore also calls OnVariableUnbind
        // directly under a write lock.
        this.Variables.Binding.Bound += OnVariableBind;
        this.Variables.Binding.Unbound += OnVariableUnbind;
    }

    /// <summary>
    /// Returns ChannelWorker without a null check, so callers get null while the channel is stopped
    /// or running in simulation mode.
    /// </summary>
    public OpcUaNodeMonitor Worker
    {
        get
        {
            var self = this;

            return self.ChannelWorker!;
        }
    }

    [CodabixEntityType(typeof(OpcClientChannelSettings))]
    public override CodabixModuleChannelSettings Settings
    {
        get
        {
            return base.Settings;
        }
    }

    [CodabixEntity(Order = 40)]
    public OpcClientDeviceChannelVariables Variables
    {
        get
        {
            // The null-forgiving operator assumes the entity framework has populated Variables.
            return GetValue<OpcClientDeviceChannelVariables?>(nameof(Variables), null)!;
        }
    }

    [CodabixEntity(Name = "Alarms + Events", Order = 50)]
    public OpcClientDeviceChannelEvents? Events
    {
        get
        {
            return GetValue<OpcClientDeviceChannelEvents?>(nameof(Events), null);
        }
    }

    /// <summary>
    /// Throws InvalidOperationException if no worker is running or the binding has no service, and
    /// ArgumentException if a given ID matches no node.
    /// </summary>
    public async Task Browse(string? nodeId, bool? browseChildren)
    {
        var worker = this.ChannelWorker;

        if (worker == null)
        {
            throw new InvalidOperationException("The channel is not started.");
        }

        var service = this.Binding.Service;

        if (service == null)
        {
            throw new InvalidOperationException();
        }

        ICodabixNodeLock? nodeLock = null;

        // A read lock is needed only when a node ID must be resolved in the node tree.
        if (nodeId != null)
        {
            nodeLock = await service.LockReadAsync();
        }

        Task browseTask;

        try
        {
            ICodabixNode? node = null;

            if (nodeId != null)
            {
                Guid guid;
                long numericId;

                // IDs are tried as a Guid first, then as an invariant long, then as a plain
                // string; for example, "123" is looked up as the number 123, and "abc" as text.
                if (Guid.TryParse(nodeId, out guid))
                {
                    node = this.ChannelLoadNode.FindNode(guid, CodabixFindNodeOptions.Recursive);
                }
                else if (long.TryParse(nodeId, NumberStyles.Integer, CultureInfo.InvariantCulture, out numericId))
                {
                    node = this.ChannelLoadNode.FindNode(
                        numericId,
                        CodabixFindNodeOptions.Recursive
                    );
                }
                else
                {
                    node = this.ChannelLoadNode.FindNode(
                        nodeId,
                        CodabixFindNodeOptions.Recursive
                    );
                }

                if (node == null)
                {
                    throw new ArgumentException("Node with '" + nodeId + "' ID was not found! Please check the node existance or node ID");
                }

                // Selecting the channel node itself is treated the same as passing no ID.
                if (node == this.ChannelLoadNode)
                {
                    node = null;
                }
            }

            // The task is started while the lock is held but awaited only after the lock is
            // released, so the lock covers just node resolution and the start of the call.
            browseTask = worker.BrowseAsync(
                node,
                browseChildren.HasValue ? browseChildren.GetValueOrDefault() : true
            );
        }
        finally
        {
            // Disposing in finally releases the lock even when the node lookup throws.
            nodeLock?.Dispose();
        }

        await browseTask;
    }

    protected override bool StartCore()
    {
        if (!base.StartCore())
        {
            return false;
        }

        var service = this.Binding.Service;

        if (service == null)
        {
            return false;
        }

        // OnVariableUnbind is called under the write lock before any worker exists.
        using (service.LockWrite())
        {
            this.OnVariableUnbind();
        }

        this.StatusLog.SetStatus("CONNECTING", 0);

        this.LicenseManager = OpcClientPlugin.GetInstance().GetLicenseVolumeResourceManager();

        // If acquired is greater than 0, the workers receive null; otherwise they receive
        // available as a long? argument.
        var (acquired, available) = this.LicenseManager.TryAcquireVolumeResource(1L);

        // if volume is acquired
        this.IsLicenseAcquired = (acquired > 0L);

        // get settings
        bool isSimulation;

        // The settings are loaded fresh on every start, and IsSimulation is read while the same
        // write lock is still held.
        using (this.Binding.Service!.LockWrite())
        {
            this.Settings.Load();

            isSimulation = ((OpcClientChannelSettings)(object)this.Settings).IsSimulation;
        }

        // Each start creates exactly one of the two workers.
        if (isSimulation)
        {
            this.ChannelSimulationWorker = new CodabixSimulationChannelWorker<OpcClientDeviceChannelVariables, EntityTypeModuleVariable, object>(
                this,
                this.IsLicenseAcquired ? null : (long?)available
            );

            this.ChannelSimulationWorker.Start();
        }
        else
        {
            this.ChannelWorker = new OpcUaNodeMonitor(
                this.StatusLog,
                this,
                this.IsLicenseAcquired ? null : (long?)available
            );

            this.ChannelWorker.Start();
        }

        return true;
    }

    protected override void PrepareStopCore()
    {
        // Each existing worker is told to prepare to stop before the base class runs its own
        // preparation.
        this.ChannelWorker?.PrepareStop();

        this.ChannelSimulationWorker?.PrepareStop();

        base.PrepareStopCore();
    }

    /// <summary>
    /// Returns true whatever base.StopCore returns; the workers are stopped and cleared before the
    /// license release and the STOPPED status.
    /// </summary>
    protected override bool StopCore()
    {
        var self = this;

        if (self.ChannelWorker != null)
        {
            self.ChannelWorker.Stop();
        }

        self.ChannelWorker = null;

        if (self.ChannelSimulationWorker != null)
        {
            self.ChannelSimulationWorker.Stop();
        }

        self.ChannelSimulationWorker = null;

        if (this.IsLicenseAcquired)
        {
            this.LicenseManager.ReleaseVolumeResource(1L);
        }

        this.StatusLog.SetStatus("STOPPED", 100);

        base.StopCore();

        return true;
    }
}
