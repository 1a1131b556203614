/*
 * Defines the channel side of the Beckhoff device: a settings entity with the ADS target NetId,
 * port, timeout and date-time interpretation, and a channel that builds an AdsChannelWorker,
 * offers a Browse action and holds one license volume while running. StartCore asks the plugin's
 * license volume manager for one unit before the base start. If a unit was granted, the worker is
 * given null. Otherwise it is given the free-use device count, which makes the worker refuse to
 * connect. The unit is returned when the base start fails or the base stop succeeds, so acquiring
 * and releasing stay paired.
 */
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

using Codabix.BeckhoffDevicePlugin;
using Codabix.Configuration;
using Codabix.EntityModel;
using Codabix.Plugin;

using Lorvirix;

internal sealed class DeviceModuleVariable : CodabixBasicModuleVariable<DeviceModuleVariable>
{
	protected override CodabixEntityType EntityType => GetEntityTypeDirectly();
}

internal sealed class AdsChannelSettings : Codabix.EntityModel.Modules.Device.CodabixDeviceChannelSettings
{
	[CodabixEntityAttribute(DisplayName = "AMS NetId", DefaultValue = "127.0.0.1.1.1",
		Description = "The AMS NetId of the target ADS device.", Order = 10)]
	public string AmsNetId => GetValue(nameof(AmsNetId), (string)null!);

	[CodabixEntityAttribute(DisplayName = "AMS Port", DefaultValue = 851, Description = "The AMS port of the target ADS device.", Order = 20)]
	public int AmsPort => GetValue(nameof(AmsPort), 0);

	[CodabixEntityAttribute(DisplayName = "Operation Timeout", DefaultValue = 5000,
		Description = "Timeout for operations like reading or writing values.", Order = 30)]
	public int OperationTimeout => GetValue(nameof(OperationTimeout), 0);

	[CodabixEntityAttribute(DisplayName = "DateTime Interpretation", DefaultValue = ChannelDateTimeInterpretation.Utc,
		Description = "The time zone interpretation of DateTime values.", Order = 40)]
	public ChannelDateTimeInterpretation DateTimeInterpretation
	{
		get => GetValue(nameof(DateTimeInterpretation),
			ChannelDateTimeInterpretation.Utc);
		set => SetValue(nameof(DateTimeInterpretation), value);
	}
}

sealed class AdsChannel :
	CodabixBasicDeviceChannel<CodabixBasicModuleVariableCollection<DeviceModuleVariable>, DeviceModuleVariable, (global::TwinCAT.Ads.AdsClient, ChannelDateTimeInterpretation)>
{
	/// <summary>
	/// Kept from StartCore so that StopCore releases through the same manager; StopCore relies on
	/// StartCore having set it.
	/// </summary>
	private ICodabixPluginLicenseVolumeResourceManager? licenseVolumeResourceManager;
	private bool pluginLicenseAcquired;
	private long pluginLicenseFreeUseLicenseDeviceCount;

	[CodabixEntityType(typeof(AdsChannelSettings))]
	public override Codabix.EntityModel.Modules.CodabixModuleChannelSettings Settings => base.Settings;

	public new AdsChannelWorker? Worker => (AdsChannelWorker?)base.Worker;

	/// <summary>
	/// Browse the device to generate variables.
	/// </summary>
	[CodabixEntityAttribute]
	public Task Browse()
	{
		AdsChannelWorker? worker = Worker;

		// Without a worker there is no connection to browse, so the call fails at once instead of
		// returning a task.
		if (worker == null)
		{
			throw new InvalidOperationException("The plugin is not running.");
		}

		return worker.Browse();
	}

	protected override CodabixBasicChannelWorker<CodabixBasicModuleVariableCollection<DeviceModuleVariable>, DeviceModuleVariable, (global::TwinCAT.Ads.AdsClient, ChannelDateTimeInterpretation)> CreateChannelWorker()
	{
		// A null limit lets the worker connect normally. A value puts the worker into its free-use
		// error state on every connection check.
		return new AdsChannelWorker(this, pluginLicenseAcquired ? (long?)null : pluginLicenseFreeUseLicenseDeviceCount);
	}

	protected override bool StartCore()
	{
		licenseVolumeResourceManager = Codabix.BeckhoffDevicePlugin.Plugin.Current!.GetLicenseVolumeResourceManager();
		(long acquiredVolumes, long freeUseDeviceCount) = licenseVolumeResourceManager.TryAcquireVolumeResource(1);

		pluginLicenseAcquired = acquiredVolumes > 0;
		pluginLicenseFreeUseLicenseDeviceCount = freeUseDeviceCount;

		bool r = base.StartCore();

		// When the base start fails, the unit is returned at once, so a channel that never started
		// does not keep a license volume.
		if (pluginLicenseAcquired && !r)
		{
			licenseVolumeResourceManager.ReleaseVolumeResource(1);
		}

		return r;
	}

	protected override bool StopCore()
	{
		bool r = base.StopCore();

		if (pluginLicenseAcquired && r)
		{
			licenseVolumeResourceManager!.ReleaseVolumeResource(1);
		}

		return r;
	}
}
