/*
 * Starts and stops the MQTT channel in one of two ways chosen by UseDataflow, holding one license
 * volume unit while it runs. On the dataflow path the license is taken first, outbound connections
 * are checked, and an MqttDataContext feeds a write flow and a read flow over every topic node
 * into a running controller. If any start step throws, the context and the license are released
 * before the error is passed on. The other path starts an MqttBridge even without a license,
 * handing it the limit instead. StopCore shuts down whichever path ran, gives back the license and
 * marks the status stopped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Codabix;
using Codabix.ComponentModel.Dataflow;
using Codabix.ComponentModel.Dataflow.Specialized;
using Codabix.Configuration;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Device;
using Codabix.Mqtt.ClientDevicePlugin;
using Codabix.Plugin;

[CodabixEntityResources(typeof(Resources))]
internal sealed partial class MqttDeviceChannel: CodabixDeviceChannel
{
    private static readonly Boolean UseDataflow;

    private CodabixDataflow.Controller _controller;

    private MqttBridge _bridge;

    private ICodabixPluginLicenseVolumeResourceManager _licenseManager;

    private Boolean _licenseAcquired;

    internal MqttDeviceChannel(String name)
        : this()
    {
        base.Name = name;
    }

    [CodabixEntityType(typeof(MqttChannelSettings))]
    public override CodabixModuleChannelSettings Settings => base.Settings;

    [CodabixEntity]
    public TopicCollection Topics => base.GetValue<TopicCollection>(StringLookup.Get(1486697515), null);

    protected override Boolean StartCore()
    {
        if (!base.StartCore())
            return false;

        if (base.Binding.Service == null)
            return false;

        if (UseDataflow)
        {
            this._licenseManager = DevicePlugin.Instance.GetLicenseVolumeResourceManager();
            // Any acquired count above zero counts as holding the license; limit is only used to
            // report it.
            var (acquired, limit) = this._licenseManager.TryAcquireVolumeResource(1L);
            this._licenseAcquired = acquired > 0L;

            try
            {
                if (!this._licenseAcquired)
                {
                    // Without a license no controller is built, so _controller stays null and
                    // StopCore relies on its null checks.
                    this.LogError(Resources.Channel_LicenseVolumeExceeded, limit);
                }
                else
                {
                    CodabixProjectSettings.Instance.AccessSecurity.DenyIfOutboundConnectionsNotAllowed();

                    var context = MqttDataContext.Create(this);
                    try
                    {
                        base.LogInformation(Resources.Channel_Starting);

                        // Flattens the per-topic variable groups into one sequence holding the
                        // node of every variable.
                        IEnumerable<ICodabixNode> nodes = context.GetTopics()
                                                                 .SelectMany(topic => topic.Value, (topic, summary) => summary.Node);

                        // Writes made to these nodes go to NodeWriteProcessor, and values from
                        // NodeValueProvider are read into the same nodes.
                        var write = CodabixNodeDataflow.FromWrite(this, nodes).To(new NodeWriteProcessor());
                        var read = CodabixNodeDataflow.From(new NodeValueProvider()).To(this, nodes);

                        this._controller = CodabixDataflow.RunWith(context, write, read);
                    }
                    catch
                    {
                        // Disposed here only when building or running the flows throws.
                        context.Dispose();
                        throw;
                    }
                }

                base.LogInformation(Resources.Channel_Started);
            }
            catch
            {
                // Released only when it was acquired, so the volume count stays balanced.
                if (this._licenseAcquired)
                    this._licenseManager.ReleaseVolumeResource(1L);

                throw;
            }
        }
        else
        {
            this.Status.Update(0, Resources.Channel_Starting);

            this._licenseManager = DevicePlugin.Instance.GetLicenseVolumeResourceManager();
            var (acquired, limit) = this._licenseManager.TryAcquireVolumeResource(1L);
            this._licenseAcquired = acquired > 0L;

            // A null limit tells the bridge it is licensed; otherwise it gets the limit that was
            // exceeded.
            this._bridge = new MqttBridge(this, this._licenseAcquired ? null : (Int64?)limit);
            this._bridge.Start();
        }

        return true;
    }

    protected override Boolean StopCore()
    {
        if (UseDataflow)
        {
            base.LogInformation(Resources.Channel_Stopping);

            this._controller?.Shutdown();
            this._controller?.Dispose();
            this._controller = null;
        }
        else
        {
            this._bridge.Stop();
            this._bridge = null;
        }

        // Pairs with the acquire in StartCore on both paths.
        if (this._licenseAcquired)
            this._licenseManager.ReleaseVolumeResource(1L);

        this.Status.Update(100, Resources.Channel_Stopped);
        return base.StopCore();
    }
}
