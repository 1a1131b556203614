/*
 * Runs a device channel that, when started, asks the plugin's license volume manager for one unit
 * and then takes one of two paths chosen by useDataflow. On the dataflow path it builds a data
 * context and runs two sinks: writes on the transmit node go to the node service, and a connection
 * provider feeds the receive node. On the other path it runs a standby controller. StopCore tears
 * down whatever that branch created and releases the license unit only if one was granted. The
 * data context takes its settings and endpoint resolvers from a snapshot made under a read lock on
 * the service.
 */
using System;
using System.Diagnostics;
using Codabix;
using Codabix.Configuration;
using Codabix.ComponentModel.Dataflow;
using Codabix.ComponentModel.Dataflow.Specialized;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Device;
using Codabix.Plugin;

[CodabixEntityResources(typeof(ResourceMessages))]
sealed partial class LicensedDeviceChannel : CodabixDeviceChannel
{
    /// <summary>
    /// Both StartCore and StopCore branch on this value; because it is static and readonly, it
    /// cannot change between a start and its stop, so teardown always matches setup.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private static readonly bool useDataflow;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Codabix.ComponentModel.Dataflow.CodabixDataflow.Controller dataflowController;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private LicensedDeviceChannel.ChannelDataContext dataContext;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private StandbyController standbyController;
    
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private Codabix.Plugin.ICodabixPluginLicenseVolumeResourceManager licenseManager;
    
    /// <summary>
    /// Records whether TryAcquireVolumeResource granted a unit, so StopCore and the start failure
    /// handler release only a unit that was actually obtained.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool licenseAcquired;
    
    [CodabixEntityAttribute(Order = 100)]
    public EndpointSet Endpoints
    {
        get
        {
            return base.GetValue<EndpointSet>(StringCache.cl(-1569213122), null);
        }
    }
    
    /// <summary>
    /// The attribute declares ConnectionSettings as the entity type; ChannelBinding relies on this
    /// when it casts Settings to ConnectionSettings.
    /// </summary>
    [CodabixEntityType(typeof(ConnectionSettings))]
    public override Codabix.EntityModel.Modules.CodabixModuleChannelSettings Settings
    {
        get
        {
            return base.Settings;
        }
    }
    
    /// <summary>
    /// Returns false before touching the license if the base start fails or the binding has no
    /// service.
    /// </summary>
    protected override bool StartCore()
    {
        if (!base.StartCore())
        {
            return false;
        }
        if (this.Binding.Service == null)
        {
            return false;
        }
        if (useDataflow)
        {
            base.Status.Update(0, ResourceMessages.hn());
            this.licenseManager = Codabix.SocketDevicePlugin.DevicePlugin.Instance.GetLicenseVolumeResourceManager();
            (long acquired, long revokedLimitSeconds) = this.licenseManager.TryAcquireVolumeResource(1L);
            // A grant is any positive acquired count; revokedLimitSeconds is only used when
            // nothing was granted.
            this.licenseAcquired = acquired > 0L;
            try
            {
                if (!this.licenseAcquired)
                {
                    // Without a license the status is set to -1 with the revoked limit in the
                    // message, and StartCore still returns true; no controller or context is
                    // stored, so StopCore's null checks skip them.
                    base.Status.Update(-1, $"{StringCache.cl(-1569213138)}{StringCache.cl(-1569213066)}{revokedLimitSeconds}{StringCache.cl(-1569213074)}");
                }
                else
                {
                    // This check runs before the context exists; if it throws, the outer catch
                    // releases the unit already acquired.
                    CodabixProjectSettings.Instance.AccessSecurity.DenyIfOutboundConnectionsNotAllowed();
                    LicensedDeviceChannel.ChannelDataContext context = LicensedDeviceChannel.ChannelDataContext.Create(this);
                    // If wiring fails, the inner catch disposes the context and rethrows to the
                    // outer catch, which releases the license. The context is stored only after
                    // success, so StopCore never sees a half-built one.
                    try
                    {
                        base.LogWarning(ResourceMessages.hn(), Array.Empty<object>());
                        // Write sink: writes to the transmit resolver's node are consumed by a
                        // NodeRequestProcessor on the service's node service.
                        CodabixDataflow<CodabixNodeRequest>.Sink<CodabixNodeDataflow> writeSink = CodabixNodeDataflow.FromWrite(this, new ICodabixNode[]
                        {
                            context.GetTransmitResolver().Node
                        }).To(new ICodabixDataConsumer<CodabixNodeRequest>[]
                        {
                            new NodeRequestProcessor(base.Binding.Service.NodeService)
                        });
                        // Read sink: requests produced by NodeConnectionProvider are delivered
                        // into the receive resolver's node.
                        CodabixDataflow<CodabixNodeRequest>.Sink<CodabixNodeDataflow> readSink = CodabixNodeDataflow.From(new ICodabixDataProducer<CodabixNodeRequest>[]
                        {
                            new NodeConnectionProvider()
                        }).To(this, new ICodabixNode[]
                        {
                            context.GetReceiveResolver().Node
                        });
                        // Both sinks run against the shared context; the returned controller is
                        // the handle StopCore uses to shut them down.
                        this.dataflowController = CodabixDataflow.RunWith<CodabixNodeRequest, CodabixNodeDataflow>(context, new CodabixDataflow<CodabixNodeRequest>.Sink<CodabixNodeDataflow>[]
                        {
                            writeSink,
                            readSink,
                        });
                    }
                    catch
                    {
                        context.Dispose();
                        throw;
                    }
                    this.dataContext = context;
                }
            }
            catch
            {
                if (this.licenseAcquired)
                {
                    this.licenseManager.ReleaseVolumeResource(1L);
                }
                throw;
            }
        }
        else
        {
            base.Status.Update(0, StringCache.cl(-1569213101));
            this.licenseManager = Codabix.SocketDevicePlugin.DevicePlugin.Instance.GetLicenseVolumeResourceManager();
            (long acquired, long revokedLimitSeconds) = this.licenseManager.TryAcquireVolumeResource(1L);
            this.licenseAcquired = acquired > 0L;
            // A null limit marks a licensed standby. For example, acquired 0 with
            // revokedLimitSeconds 300 passes 300 to the controller.
            long? durationInRevokedStateLimitSeconds;
            if (this.licenseAcquired)
            {
                durationInRevokedStateLimitSeconds = null;
            }
            else
            {
                durationInRevokedStateLimitSeconds = new long?(revokedLimitSeconds);
            }
            this.standbyController = new StandbyController(this, durationInRevokedStateLimitSeconds);
            this.standbyController.Start();
        }
        return true;
    }
    
    protected override bool StopCore()
    {
        if (useDataflow)
        {
            // Shutdown runs before Dispose. Clearing the fields afterwards means a later stop
            // finds nothing to shut down or dispose again.
            Codabix.ComponentModel.Dataflow.CodabixDataflow.Controller controller = this.dataflowController;
            if (controller != null)
            {
                controller.Shutdown();
            }
            Codabix.ComponentModel.Dataflow.CodabixDataflow.Controller controller2 = this.dataflowController;
            if (controller2 != null)
            {
                controller2.Dispose();
            }
            this.dataflowController = null;
            LicensedDeviceChannel.ChannelDataContext context = this.dataContext;
            if (context != null)
            {
                context.Dispose();
            }
            this.dataContext = null;
        }
        else
        {
            this.standbyController.Stop();
            this.standbyController = null;
        }
        // Releases exactly the one unit requested in StartCore, and only when it was granted.
        if (this.licenseAcquired)
        {
            this.licenseManager.ReleaseVolumeResource(1L);
        }
        // Status is set to 100 before the base stop runs.
        base.Status.Update(100, StringCache.cl(-1569213000));
        return base.StopCore();
    }

    public sealed partial class ChannelDataContext : CodabixDataContext, IDisposable
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ChannelLifetime lifetime;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixEntityStatusLogger logger;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EndpointBase.LineEndingResolver receiveResolver;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ConnectionSettings.SettingsSnapshot settings;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EndpointBase.LineEndingResolver transmitResolver;

        /// <summary>
        /// Load, binding creation and both snapshots happen under one read lock, so settings and
        /// resolvers come from the same consistent state. The constructor is private; instances
        /// come from Create.
        /// </summary>
        private ChannelDataContext(LicensedDeviceChannel channel)
        {
            this.logger = channel;
            using (channel.Binding.Service.LockRead())
            {
                channel.Load();
                LicensedDeviceChannel.ChannelBinding binding = channel.CreateBinding();
                this.settings = binding.GetSettings();
                this.transmitResolver = binding.GetEndpoints().GetTransmit();
                this.receiveResolver = binding.GetEndpoints().GetReceive();
                this.lifetime = new ChannelLifetime();
            }
        }

        public override ICodabixEntityStatusLogger Logger
        {
            get
            {
                return this.logger;
            }
        }

        /// <summary>
        /// The lifetime is disposed only on explicit disposal, after base cleanup, and not on the
        /// finalizer path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                this.GetLifetime().Dispose();
            }
        }
    }
    
    public sealed partial class ChannelBinding
    {
        private readonly ConnectionSettings.SettingsSnapshot settings;
        
        private readonly EndpointSet.EndpointSetBinding endpoints;
        
        /// <summary>
        /// Captures the endpoint binding and a settings snapshot at construction, so the channel's
        /// data context works from values fixed at start time.
        /// </summary>
        internal ChannelBinding(LicensedDeviceChannel channel)
        {
            this.endpoints = channel.Endpoints.CreateBinding();
            this.settings = ((ConnectionSettings)channel.Settings).CreateSnapshot();
        }
    }
}
