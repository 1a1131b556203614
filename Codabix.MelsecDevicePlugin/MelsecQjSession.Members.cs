using System;
using System.Runtime.InteropServices;

internal sealed partial class MelsecQjSession
{
	/// <summary>
	/// A session from the channel's settings: the 3E frame's route (network number, PC number, destination module I/O number)
	/// rides in the command message, the monitoring timer is the timeout.
	/// </summary>
	public MelsecQjSession(string host, int port, int networkNumber, int pcNumber, int destinationModuleIo, int destinationModuleStation, int monitoringTimer, PlcOptions deviceType)
		: this(host, port, deviceType, networkNumber & 0xFF | (pcNumber & 0xFF) << 8 | (destinationModuleIo & 0x3FF) << 16 | (destinationModuleStation & 0x3F) << 26, monitoringTimer)
	{
	}

	public bool IsOpen => handle is not null;

	public void Open()
	{
		ObjectDisposedException.ThrowIf(disposed, this);
		if (handle is not null)
		{
			return;
		}

		var result = NativeMethods.Open(ipAddress, port, (int)options, commandMessage, timeout, connectTimeoutMilliseconds, readTimeoutMilliseconds, writeTimeoutMilliseconds);
		if (result < 0)
		{
			throw ProtocolException.FromSession(ErrorCode.Open, result, $"connection to {ipAddress}:{port}");
		}

		handle = result;
	}

	/// <summary>Asks the PLC for its system information (the check that the station answers).</summary>
	public string ReadSystemInfo()
	{
		var buffer = new byte[64];
		if (NativeMethods.ReadSystemInfo(GetHandle(), buffer) != 0)
		{
			throw ProtocolException.FromSession(ErrorCode.SystemInfo, GetHandle(), "system information");
		}

		return System.Text.Encoding.ASCII.GetString(buffer).TrimEnd('\0');
	}

	public ProtocolException ReadWords(DeviceCode code, int address, Span<short> buffer) => Call(ErrorCode.Read, NativeMethods.ReadWords, code, address, buffer);

	public ProtocolException WriteWords(DeviceCode code, int address, Span<short> buffer) => Call(ErrorCode.Write, NativeMethods.WriteWords, code, address, buffer);

	public ProtocolException WriteDoubleWords(DeviceCode code, int address, Span<int> buffer) => Call(ErrorCode.Write, NativeMethods.WriteDoubleWords, code, address, buffer);

	public ProtocolException WriteReals(DeviceCode code, int address, Span<float> buffer) => Call(ErrorCode.Write, NativeMethods.WriteReal, code, address, buffer);

	public ProtocolException ReadBits(DeviceCode code, int address, Span<byte> buffer) => Call(ErrorCode.Read, NativeMethods.ReadBits, code, address, buffer);

	public ProtocolException WriteBits(DeviceCode code, int address, Span<byte> buffer) => Call(ErrorCode.Write, NativeMethods.WriteBits, code, address, buffer);

	private unsafe ProtocolException Call<T>(ErrorCode errorCode, Func<int, int, int, int, nint, int> function, DeviceCode code, int address, Span<T> buffer)
		where T : unmanaged
	{
		var handle = GetHandle();
		fixed (T* pointer = buffer)
		{
			if (function(handle, (int)code, address, buffer.Length, (nint)pointer) == 0)
			{
				return null;
			}
		}

		return ProtocolException.FromSession(errorCode, handle, $"{new DeviceAddress(code, address)} ({buffer.Length} × {typeof(T).Name})");
	}

	private int GetHandle()
	{
		ObjectDisposedException.ThrowIf(disposed, this);
		return handle ?? throw new InvalidOperationException("The session is not open.");
	}

	private void Dispose(bool disposing)
	{
		if (disposed)
		{
			return;
		}

		disposed = true;
		if (handle is int h)
		{
			handle = null;
			NativeMethods.Close(h);
		}
	}

	~MelsecQjSession()
	{
		Dispose(false);
	}

	internal static partial class NativeMethods
	{
		private static readonly Lazy<nint> library = new(() => NativeLibrary.Load("codabix-melsecqjdll", typeof(NativeMethods).Assembly, null));

		/// <summary>Loads the native library (beside the plugin) once; throws when it is missing.</summary>
		public static void EnsureLoaded()
		{
			_ = library.Value;
		}

		public static unsafe int ReadSystemInfo(int handle, byte[] buffer)
		{
			fixed (byte* pointer = buffer)
			{
				return GetSystemInfo(handle, (nint)pointer);
			}
		}
	}
}
