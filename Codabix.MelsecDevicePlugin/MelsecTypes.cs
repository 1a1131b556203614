using Codabix.Plugin;

/// <summary>The variables of a Melsec channel.</summary>
internal sealed class DeviceRequest : CodabixBasicModuleVariableCollection<MelsecVariable>
{
}

/// <summary>The PLC series the session speaks to (the channel's <see cref="Codabix.MelsecDevicePlugin.MelsecDeviceChannelDeviceType"/>).</summary>
internal enum PlcOptions
{
	QPlc = 0,
	APlc = 1
}

/// <summary>How an element of a device is accessed: a bit, a word (16 bits), a double word or a real (32 bits).</summary>
internal enum AddressInfo
{
	Bit,
	Word,
	DoubleWord,
	Real
}

/// <summary>The session operation that failed.</summary>
internal enum ErrorCode
{
	Open,
	Read,
	Write,
	SystemInfo
}

internal interface IArrayValue<T> : IBlockList
{
	new T this[int index] { get; }
}

/// <summary>A single value of a block.</summary>
internal sealed class BlockValue<T> : ValueHolder<T>
{
	public BlockValue(BlockLayout layout)
		: base(layout, default!)
	{
	}

	public override string ToString()
	{
		return typeof(T).Name;
	}
}

internal partial class ValueArray<T>
{
	public ValueArray(BlockLayout layout)
		: base(layout, new T[layout.GetElementCount()])
	{
	}
}

internal sealed partial class ReadOutcome
{
	public ProtocolException GetException()
	{
		return exception;
	}
}

internal sealed partial class ProtocolException
{
	public ErrorCode ErrorCode => errorCode;

	public int LastErrorCode => lastErrorCode;

	/// <summary>The error of the session's last call (the native library's last error and socket error of the handle).</summary>
	internal static ProtocolException FromSession(ErrorCode errorCode, int handle, string what)
	{
		var lastErrorCode = MelsecQjSession.NativeMethods.GetLastErrorCode(handle);
		var socketError = MelsecQjSession.NativeMethods.GetSocketError(handle);
		var reason = lastErrorCode switch
		{
			2 => "unknown device",
			3 => "address out of range",
			4 => "access not allowed for this device",
			5 => "invalid argument",
			_ => "not connected"
		};
		return new ProtocolException($"{errorCode} {what} failed: {reason} (error code {lastErrorCode}, socket error {socketError}).", errorCode, lastErrorCode, socketError);
	}
}

internal sealed partial class ConnectionSettings
{
	public int NetworkNumber { get; set; }

	public int PcNumber { get; set; } = 0xFF;

	public int DestinationModuleIo { get; set; } = 0x3FF;

	public int DestinationModuleStation { get; set; }

	public string GetHost() => IpAddress;

	public int GetPort() => Port;

	public int GetNetworkNumber() => NetworkNumber;

	public int GetPcNumber() => PcNumber;

	public int GetDestinationModuleIo() => DestinationModuleIo;

	public int GetDestinationModuleStation() => DestinationModuleStation;

	public int GetMonitoringTimer() => Timeout;

	public PlcOptions GetDeviceType() => CommandType;
}
