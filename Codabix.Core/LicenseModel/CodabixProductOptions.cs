using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Lorvirix.Licensing;

namespace Codabix.LicenseModel;

/// <summary>
/// A class containing the license information of the current instance.
/// </summary>
public partial class CodabixProductOptions
{
    /// <summary>
    /// Option key for limiting the number of devices or server variables.
    /// </summary>
    public const string DeviceLimitOption = "device-limit";
    /// <summary>
    /// Option key for limiting the number of exchanged variables.
    /// </summary>
    public const string ExchangeLimitOption = "exchange-limit";
    /// <summary>
    /// Option key for limiting the number of OPC UA Servers.
    /// </summary>
    public const string OpcUaServerLimitOption = "opc-ua-server-limit";
    /// <summary>
    /// The product identifier for industrial IoT licenses.
    /// </summary>
    public const string ProductIdentifierIndustrialIot = "fe56ce47-cbc6-48a4-afff-958437feb849";
    /// <summary>
    /// The product identifier for industrial edge licenses.
    /// </summary>
    public const string ProductIdentifierIndustrialEdge = "26d1e91a-031f-487b-85f0-68d00007c0dc";
    /// <summary>
    /// The product identifier for industrial data hub licenses.
    /// </summary>
    public const string ProductIdentifierIndustrialDataHub = "0603ab0b-e78d-4685-b588-9152d5183959";
    /// <summary>
    /// The product identifier for Codabix Enterprise licenses.
    /// </summary>
    public const string ProductIdentifierEnterprise = "c514a84a-1a91-46e8-adb4-ad4a2d5834e8";

    /// <summary>
    /// Options included in every predefined product model.
    /// </summary>
    private static readonly IDictionary<string, string> OpcUaServerOptions = ImmutableDictionary<string, string>.Empty.AddRange(new Dictionary<string, string>
    {
        { IecTc57Option, "61970-301:OperationFeatureExtension" },
        { OpcUaServerLimitOption, OpcUaServerLimitOption },
        { DeviceLimitOption, DeviceLimitOption },
        { ExchangeLimitOption, ExchangeLimitOption },
        { OpcUaEdgeOption, "OpcUaServerFeatureExtension" },
        { AlarmsEventsOption, AlarmsEventsOption },
        { OpcDaClientOption, OpcDaClientOption },
        { OpcDaServerOption, OpcDaServerOption },
        { OpcCaCertificateSignerOption, OpcCaCertificateSignerOption },
        { OpcIecTc57ClientServerOption, OpcIecTc57ClientServerOption },
        { OpcUaClientOption, OpcUaClientOption },
        { HistoricalDataAccessOption, HistoricalDataAccessOption },
        { HistoricalDataServerOption, HistoricalDataServerOption },
        { DataAccessServerOption, DataAccessServerOption },
        { DataAccessClientOption, DataAccessClientOption },
    });

    /// <summary>
    /// Additional options included in the edge and data hub product models.
    /// </summary>
    private static readonly IDictionary<string, string> EnterpriseOptions = ImmutableDictionary<string, string>.Empty.AddRange(new Dictionary<string, string>
    {
        { OpcDaFactoryOptions, OpcDaFactoryOptions },
        { DataHubOption, DataHubOption },
        { TimeSeriesStorageOption, TimeSeriesStorageOption },
    });

    /// <summary>
    /// Synchronization object.
    /// </summary>
    private readonly object synchronizationObject;

    /// <summary>
    /// Holds the volume resources in use and available.
    /// </summary>
    private readonly Dictionary<string, (long Limit, long Acquired)> volumeResources;

    /// <summary>
    /// The friendly name of the product (or enterprise) model.
    /// </summary>
    private string currentProductModel;

    /// <summary>
    /// The license options.
    /// </summary>
    private IReadOnlyDictionary<string, string> options;

    /// <summary>
    /// Initializes a new instance of the <see cref="CodabixProductOptions"/> class.
    /// </summary>
    public CodabixProductOptions()
    {
        this.synchronizationObject = new object();
        this.volumeResources = new Dictionary<string, (long Limit, long Acquired)>();
        this.options = new Dictionary<string, string>();
    }

    /// <summary>
    /// Gets the current product model details.
    /// </summary>
    /// <value>The current product model details.</value>
    public (string CurrentProductModel, IEnumerable<(string, long Have, long Acquired)> Volumes, IReadOnlyDictionary<string, string> Options) CurrentProductModelDetails
    {
        get
        {
            lock (this.synchronizationObject)
            {
                return (this.currentProductModel, this.volumeResources.Where(x => x.Value.Limit > 0).Select(x => (x.Key, x.Value.Limit, x.Value.Acquired)).ToArray(), this.options.ToImmutableDictionary());
            }
        }
    }

    /// <summary>
    /// Formats the limit option.
    /// </summary>
    /// <param name="limitOption">The limit option.</param>
    /// <returns>A tuple with formatted limit option and whether it should stack with the explicit limit.</returns>
    public static (string, bool) FormatLimitOption(string limitOption)
    {
        switch (limitOption)
        {
            case DeviceLimitOption: return (DevicesAndServerVariables, true);
            case ExchangeLimitOption: return (ExchangedVariables, true);
            case GroupsOption: return (Groups, false);
        }

        return (limitOption, true);
    }

    /// <summary>
    /// Updates the product options from the license.
    /// </summary>
    /// <param name="license">The license.</param>
    public void UpdateFromLicense(License license)
    {
        var optionValues = new Dictionary<string, long>();

        string? productModel = null;
        IReadOnlyDictionary<string, object>? volumes = null;

        if (license.Options.TryGetValue(DeviceIdentifiersOption, out var deviceIdentifiers))
        {
            var deviceIdentifiersDictionary = (IReadOnlyDictionary<string, object>)deviceIdentifiers;

            var productId = (string)deviceIdentifiersDictionary[ProductIdentifiersOption];
            productModel = productId;
            if (deviceIdentifiersDictionary.TryGetValue(VolumesOption, out var volumeResources))
            {
                volumes = (IReadOnlyDictionary<string, object>)volumeResources;
            }
        }

        var newOptions = new Dictionary<string, string>();

        if (productModel is null)
        {
            this.currentProductModel = ProductModelNone;
            optionValues[DeviceLimitOption] = -1;
            optionValues[ExchangeLimitOption] = -1;
            optionValues[GroupsOption] = -1;
        }
        else if (productModel == ProductIdentifierIndustrialIot)
        {
            this.currentProductModel = ProductModelMiniKit;
            optionValues[DeviceLimitOption] = 5;
            optionValues[GroupsOption] = 5;
            newOptions.Add(OpcUaServerOption, IecTc57Option);
            foreach (var kvp in OpcUaServerOptions)
            {
                newOptions.Add(kvp.Key, kvp.Value);
            }
        }
        else if (productModel == ProductIdentifierIndustrialEdge)
        {
            this.currentProductModel = ProductModelIndustrialEdge;
            optionValues[DeviceLimitOption] = 5;
            optionValues[ExchangeLimitOption] = 5;
            optionValues[GroupsOption] = 5;
            newOptions.Add(OpcUaServerOption, IecTc57Option);
            newOptions.Add(OpcUaServerLimitOption, UnlimitedConstant);
            foreach (var kvp in OpcUaServerOptions)
            {
                newOptions.TryAdd(kvp.Key, kvp.Value);
            }

            foreach (var kvp in EnterpriseOptions)
            {
                newOptions.Add(kvp.Key, kvp.Value);
            }
        }
        else if (productModel == ProductIdentifierIndustrialDataHub)
        {
            this.currentProductModel = ProductModelIndustrialDataHub;
            optionValues[DeviceLimitOption] = 50;
            optionValues[ExchangeLimitOption] = 50;
            optionValues[GroupsOption] = 50;
            newOptions.Add(OpcUaServerOption, IecTc57Option);
            newOptions.Add(OpcUaServerLimitOption, UnlimitedConstant);
            foreach (var kvp in OpcUaServerOptions)
            {
                newOptions.TryAdd(kvp.Key, kvp.Value);
            }

            foreach (var kvp in EnterpriseOptions)
            {
                newOptions.Add(kvp.Key, kvp.Value);
            }
        }
        else if (productModel == ProductIdentifierEnterprise)
        {
            this.currentProductModel = ProductModelEnterprise;
        }
        else
        {
            this.currentProductModel = ProductModelCustom;
        }

        if (volumes is not null)
        {
            foreach (var kvp in volumes)
            {
                optionValues[kvp.Key] = System.Convert.ToInt64(kvp.Value, CultureInfo.InvariantCulture);
            }
        }

        lock (this.synchronizationObject)
        {
            foreach (var kvp in this.volumeResources.ToArray())
            {
                this.volumeResources[kvp.Key] = (0, kvp.Value.Acquired);
            }

            foreach (var kvp in optionValues)
            {
                if (!this.volumeResources.TryGetValue(kvp.Key, out var volume))
                {
                    volume = (0, 0);
                }

                volume.Limit = kvp.Value;
                this.volumeResources[kvp.Key] = volume;
            }

            this.options = newOptions.ToImmutableDictionary();
        }
    }

    /// <summary>
    /// Tries to allocate the volume resource.
    /// </summary>
    /// <param name="volumeOption">The resource name.</param>
    /// <param name="count">The count.</param>
    /// <returns>The allocated count and its limit.</returns>
    /// <exception cref="System.ArgumentOutOfRangeException">count</exception>
    public (long, long) TryAcquireVolumeResource(string volumeOption, long count = 1L)
    {
        if (count < 0L)
        {
            throw new ArgumentOutOfRangeException();
        }

        lock (this.synchronizationObject)
        {
            if (this.volumeResources.TryGetValue(volumeOption, out var volumeResource))
            {
                if (volumeResource.Limit == -1L || volumeResource.Acquired < volumeResource.Limit)
                {
                    long number = volumeResource.Limit == -1L ? count : Math.Min(count, volumeResource.Limit - volumeResource.Acquired);
                    volumeResource.Acquired = checked(volumeResource.Acquired + number);
                    this.volumeResources[volumeOption] = volumeResource;
                    return (number, volumeResource.Limit);
                }

                return (0L, volumeResource.Limit);
            }

            return (0L, 0L);
        }
    }

    /// <summary>
    /// Releases the volume resource.
    /// </summary>
    /// <param name="volumeOption">The resource name.</param>
    /// <param name="count">The count.</param>
    /// <exception cref="System.ArgumentOutOfRangeException">count</exception>
    /// <exception cref="System.ArgumentException">volumeResource</exception>
    /// <exception cref="InvalidOperationException">The count is higher than the acquired amount.</exception>
    public void ReleaseVolumeResource(string volumeOption, long count = 1L)
    {
        if (count < 0L)
        {
            throw new ArgumentOutOfRangeException();
        }

        lock (this.synchronizationObject)
        {
            if (!this.volumeResources.TryGetValue(volumeOption, out var volumeResource))
            {
                throw new ArgumentException();
            }

            if (count > volumeResource.Acquired)
            {
                throw new InvalidOperationException();
            }

            volumeResource.Acquired -= count;
            this.volumeResources[volumeOption] = volumeResource;
        }
    }
}
