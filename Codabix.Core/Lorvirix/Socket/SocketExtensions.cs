/*
 * Socket extensions that configure TCP keep-alive and, on Windows, turn off delayed
 * acknowledgements. SetKeepAliveValues chooses one of two mechanisms: on Windows before build
 * 15063 it packs the on/off flag, time and interval into a 12-byte IOControl buffer; on newer
 * Windows and on other systems it sets the socket-level keep-alive flag and then each TCP option
 * whose value was supplied.
 */
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Lorvirix.Socket
{
	public static class SocketExtensions
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static readonly byte[] bytesTrue = BitConverter.GetBytes(1);
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static readonly Version osBuild1703 = new(10, 0, 15063);

		public static void SetKeepAliveValues(this System.Net.Sockets.Socket socket, bool enableKeepAlive, int? keepAliveTime = default, int? keepAliveInterval = default, int? keepAliveRetryCount = default)
		{
			// https://learn.microsoft.com/en-us/troubleshoot/developer/webapps/aspnet/development/network-programming
			Guard.DenyNull(socket, nameof(socket));

			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
			{
				if (Environment.OSVersion.Version < osBuild1703)
				{
					// Windows versions before build 15063 (version 1703)
					byte[] inOptionValues = new byte[sizeof(uint) * 3];
					// The values are multiplied by 1000, so a null value becomes 0 ms; checked
					// arithmetic throws OverflowException above 2,147,483 rather than wrapping.
					// The retry count is ignored on this path.
					int keepAliveTimeInMs = checked(keepAliveTime.GetValueOrDefault() * 1000);
					int keepAliveIntervalInMs = checked(keepAliveInterval.GetValueOrDefault() * 1000);

					// The layout is three 4-byte little-endian fields: on/off at bytes 0-3 (only
					// byte 0 is set), time at 4-7 and interval at 8-11; e.g. 60 becomes 60000 =
					// 0xEA60, written as 60 EA 00 00.
					inOptionValues[0] = (byte)(enableKeepAlive ? 1 : 0);
					inOptionValues[4] = (byte)((keepAliveTimeInMs >> 0) & 0xFF);
					inOptionValues[5] = (byte)((keepAliveTimeInMs >> 8) & 0xFF);
					inOptionValues[6] = (byte)((keepAliveTimeInMs >> 16) & 0xFF);
					inOptionValues[7] = (byte)((keepAliveTimeInMs >> 24) & 0xFF);
					inOptionValues[8] = (byte)((keepAliveIntervalInMs >> 0) & 0xFF);
					inOptionValues[9] = (byte)((keepAliveIntervalInMs >> 8) & 0xFF);
					inOptionValues[10] = (byte)((keepAliveIntervalInMs >> 16) & 0xFF);
					inOptionValues[11] = (byte)((keepAliveIntervalInMs >> 24) & 0xFF);

					_ = socket.IOControl(IOControlCode.KeepAliveValues, inOptionValues, default);
					return;
				}
				else
				{
					// Windows build 15063 (version 1703) or newer
					socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, enableKeepAlive);

					// Each option is set only when a value was given, so omitted ones keep the
					// system setting; values here are passed unscaled.
					if (keepAliveTime.HasValue)
						socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, keepAliveTime.Value);
					if (keepAliveInterval.HasValue)
						socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.BlockSource, keepAliveInterval.Value);
					if (keepAliveRetryCount.HasValue)
						socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.DontRoute, keepAliveRetryCount.Value);
				}
			}
			else
			{
				// Other operating systems
				socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, enableKeepAlive);

				if (keepAliveTime.HasValue)
					socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, keepAliveTime.Value);
				if (keepAliveInterval.HasValue)
					socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.BlockSource, keepAliveInterval.Value);
				if (keepAliveRetryCount.HasValue)
					socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.DontRoute, keepAliveRetryCount.Value);
			}
		}

		public static void DisableTcpDelayedAck(this System.Net.Sockets.Socket socket)
		{
			Guard.DenyNull(socket, nameof(socket));
			// Sockets using any other protocol are left untouched, with no error raised.
			if (socket.ProtocolType == ProtocolType.Tcp) // ensure protocol is TCP.
			{
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) // opcode not supported on MacOS or Linux or BSD
				{
					// A SocketException is swallowed, so a rejected control code leaves the socket
					// unchanged without failing the caller.
					try { socket.IOControl(unchecked((int)0x98000017), bytesTrue, Array.Empty<byte>()); } catch (SocketException) { }
				}
			}
		}
	}
}
