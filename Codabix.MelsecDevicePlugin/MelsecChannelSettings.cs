/*
 * Declares the connection settings of a Melsec channel. Each property reads its stored value by
 * key through the base class, and the CodabixEntity attributes supply defaults, descriptions and
 * display order from 10 to 50.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.MelsecDevicePlugin;

internal sealed class MelsecChannelSettings : CodabixDeviceChannelSettings
{
	[CodabixEntity(DefaultValue = "127.0.0.1", Description = "The IP address or DNS name of the Melsec device.", Order = 10)]
	public string Address => GetValue("Address", (string)null);

	[CodabixEntity(DefaultValue = 5002, Description = "The TCP port number of the Melsec device.", Order = 20)]
	public int Port => GetValue("Port", 0);

	/// <summary>
	/// DeviceType is the only setting here that can also be written, through SetValue under the
	/// same key.
	/// </summary>
	[CodabixEntity(DisplayName = "Device Type", DefaultValue = MelsecDeviceChannelDeviceType.QPlc, Description = "The type of the Melsec device to communicate with.", Order = 30)]
	public MelsecDeviceChannelDeviceType DeviceType
	{
		get
		{
			return GetValue("DeviceType", MelsecDeviceChannelDeviceType.QPlc);
		}
		set
		{
			SetValue("DeviceType", value);
		}
	}

	[CodabixEntity(DisplayName = "Network Number", DefaultValue = 0, Description = "The network number of the Melsec device.", Order = 40)]
	public int NetworkNumber => GetValue("NetworkNumber", 0);

	[CodabixEntity(DisplayName = "PC Number", DefaultValue = 255, Description = "The PC number of the Melsec device.", Order = 50)]
	public int PCNumber => GetValue("PCNumber", 0);
}
