/*
 * Reads a device channel's connection settings (address, port and three timeouts) from the entity
 * model, each with a declared default, and adds an SSL flag that is always false. SettingsSnapshot
 * copies these values once into readonly fields and passes the timeouts through ToTimeout, so
 * later changes to the settings do not alter a snapshot already taken.
 */
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;

[CodabixEntityResources(typeof(UiMessages))]
internal sealed partial class ConnectionSettings : CodabixDeviceChannelSettings
{
	[CodabixEntity(Order = 10, DefaultValue = "")]
	public string Address
	{
		get
		{
			return base.GetValue<string>(nameof(Address), null);
		}
	}

	[CodabixEntity(Order = 20, DefaultValue = 80)]
	public int Port
	{
		get
		{
			return base.GetValue<int>(nameof(Port), 0);
		}
	}

	/// <summary>
	/// Not an entity setting, so it cannot be configured.
	/// </summary>
	public bool UseSsl
	{
		get
		{
			return false;
		}
	}

	[CodabixEntity(Order = 30, DefaultValue = -1)]
	public int ConnectTimeout
	{
		get
		{
			return base.GetValue<int>(nameof(ConnectTimeout), 0);
		}
	}

	[CodabixEntity(Order = 40, DefaultValue = -1)]
	public int ReceiveTimeout
	{
		get
		{
			return base.GetValue<int>(nameof(ReceiveTimeout), 0);
		}
	}

	[CodabixEntity(Order = 50, DefaultValue = -1)]
	public int TransmitTimeout
	{
		get
		{
			return base.GetValue<int>(nameof(TransmitTimeout), 0);
		}
	}

	public sealed partial class SettingsSnapshot
	{
		/// <summary>
		/// Each property is read exactly once here.
		/// </summary>
		internal SettingsSnapshot(ConnectionSettings settings)
		{
			this.address = settings.Address;
			this.port = settings.Port;
			this.useSsl = settings.UseSsl;
			this.connectTimeout = ToTimeout(settings.ConnectTimeout);
			this.receiveTimeout = ToTimeout(settings.ReceiveTimeout);
			this.transmitTimeout = ToTimeout(settings.TransmitTimeout);
		}

		private readonly string address;
		private readonly int port;
		private readonly bool useSsl;
		private readonly int connectTimeout;
		private readonly int receiveTimeout;
		private readonly int transmitTimeout;
	}
}
