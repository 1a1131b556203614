/*
 * Runs one channel. StartCore lets the base start and needs a bound service. It then takes one
 * license volume unit from the plugin's manager and starts an AklanNodeWriter over the service's
 * node service. StopCore reverses this in order: it stops the writer, gives the unit back only if
 * it was taken, and then calls the base. StartCore must have reached the writer creation before
 * StopCore runs, as the writer and manager fields are set only there.
 */
using System.Diagnostics.CodeAnalysis;
using Codabix.AklanDevicePlugin;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.EntityModel.Modules.Device;
using Codabix.Plugin;

internal sealed class AklanDeviceChannel : CodabixDeviceChannel
{
    #region Members

    private AklanNodeWriter? _Processor;
    private ICodabixPluginLicenseVolumeResourceManager? _LicenseVolumeResource;
    /// <summary>
    /// True only when the acquire returned a positive transmit count; StopCore releases a unit only
    /// then.
    /// </summary>
    private bool _LicenseActivated;

    #endregion

    #region Properties

    [CodabixEntity(Description = "Provides the endpoints used for receive and transmit operations.", Order = 100)]
    public EndpointPair? Endpoints => GetValue<EndpointPair>(Constants.EndpointsPropertyName);

    /// <summary>
    /// These attributes tell Codabix that the settings entity is AklanChannelSettings; the getter
    /// itself just returns the base value.
    /// </summary>
    [SuppressMessage("Usage", "CBX0006:Codabix property should be configurable.", Justification = "No additional configuration required.")]
    [SuppressMessage("Usage", "CBX0008:Codabix item should have an explicit order.", Justification = "No additional configuration required.")]
    [SuppressMessage("Usage", "CBXPROP0009:Settings should be a property with explicit entity type specified.", Justification = "Explicit entity type already specified.")]
    [CodabixEntityType(typeof(AklanChannelSettings))]
    public override CodabixModuleChannelSettings Settings => base.Settings;

    #endregion

    #region Overridden Methods

    protected override bool StartCore()
    {
        if (base.StartCore() == false)
            return false;

        var service = this.Binding.Service;
        if (service is null)
            return false;

        Status.Update(message: "Starting license resource manager...");

        _LicenseVolumeResource = AklanPlugin.GetInstance().GetLicenseVolumeResourceManager();
        var (TransmitCount, RemainingCount) = _LicenseVolumeResource.TryAcquireVolumeResource(1); // Acquire one license resource

        _LicenseActivated = (TransmitCount > 0);
        // When licensed, the writer gets null; otherwise it gets the remaining count, e.g.
        // TransmitCount 0 and RemainingCount 5 passes 5.
        _Processor = new AklanNodeWriter(service.NodeService, this, _LicenseActivated ? null : RemainingCount);

        _Processor.Start();
        return true;
    }

    protected override bool StopCore()
    {
        _Processor!.Stop();

        if (_LicenseActivated)
        {
            _LicenseVolumeResource!.ReleaseVolumeResource(1);
        }

        Status.Update(progress: 100, message: "Stopped.");

        base.StopCore();
        return true;
    }

    #endregion
}
