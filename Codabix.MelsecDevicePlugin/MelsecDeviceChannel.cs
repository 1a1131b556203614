/*
 * Runs a Melsec device channel under a license volume. StartCore tries to take one volume unit
 * before starting the base channel, and StopCore gives that unit back after a successful stop. The
 * worker gets a limit only when no unit was taken.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules;
using Codabix.MelsecDevicePlugin;
using Codabix.Plugin;

internal sealed class MelsecDeviceChannel : CodabixBasicDeviceChannel<DeviceRequest, MelsecVariable, BlockReader>
{
	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private ICodabixPluginLicenseVolumeResourceManager licenseManager;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private bool hasAcquiredVolume;

	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private long volumeLimit;

	[CodabixEntityType(typeof(MelsecChannelSettings))]
	public override CodabixModuleChannelSettings Settings => base.Settings;

	protected override CodabixBasicChannelWorker<DeviceRequest, MelsecVariable, BlockReader> CreateChannelWorker()
	{
		// Holding a unit means the worker gets null; otherwise it gets the limit returned at
		// start.
		return new MelsecQjChannelWorker(this, (hasAcquiredVolume ? null : new long?(volumeLimit)));
	}

	protected override bool StartCore()
	{
		licenseManager = MelsecPlugin.GetInstance().GetLicenseVolumeResourceManager();
		// Asks for one unit: a first element above 0 counts as acquired, and the second element is
		// kept as the limit.
		var (num, value) = licenseManager.TryAcquireVolumeResource(1L);
		long num2 = num;
		bool flag = (hasAcquiredVolume = num2 > 0);
		long item = value;
		volumeLimit = item;
		bool flag2 = base.StartCore();
		// If the base start fails, the unit is returned, so a failed start holds no volume.
		if (flag && !flag2)
		{
			licenseManager.ReleaseVolumeResource(1L);
		}
		return flag2;
	}

	protected override bool StopCore()
	{
		bool flag = base.StopCore();
		// Only a unit this channel acquired is released, and only after the base stop succeeds.
		if (hasAcquiredVolume && flag)
		{
			licenseManager.ReleaseVolumeResource(1L);
		}
		return flag;
	}
}
