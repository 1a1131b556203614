using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;

namespace Lorvirix.Socket
{
    /// <summary>
    /// Extension methods for manipulating and reading the values of <see cref="System.Net.Sockets.Socket"/> objects.
    /// </summary>
    internal static class SocketExtensions
    {
        /// <summary>
        /// BitConverter returns four bytes in the machine's byte order, so this is the 32-bit value
        /// 1 in native layout.
        /// </summary>
        private static readonly byte[] OnArgument = BitConverter.GetBytes(1);
        /// <summary>
        /// Windows versions below 10.0.15063 take the IOControl path below instead of the
        /// per-option TCP settings.
        /// </summary>
        private static readonly Version WdmMinimum = new Version(10, 0, 15063);

        /// <summary>
        /// Assigns the given values to the keep-alive settings for the specified socket on the current platform.
        /// </summary>
        /// <param name="socket">The socket to operate on.</param>
        /// <param name="enabled"><c>true</c> to enable TCP keep-alive.</param>
        /// <param name="timeout">Number of seconds an unresponsive connection should remain open.</param>
        /// <param name="interval">Number of seconds between data packets to keep the connection alive.</param>
        /// <param name="retryAttempts">
        /// The number of attempts to send another keep-alive data packet before dropping an unresponsive connection.
        /// This setting is only supported on certain platforms and may be ignored on others.
        /// </param>
        /// <exception cref="ArgumentNullException"><paramref name="socket"/> is <c>null</c>.</exception>
        public static void SetKeepAliveValues(this System.Net.Sockets.Socket socket, bool enabled, int? timeout = null, int? interval = null, int? retryAttempts = null)
        {
            Guard.DenyNull(socket, nameof(socket));

            // Only Windows builds older than WdmMinimum use the packed 12-byte structure.
            bool win7x = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) &&
                (Environment.OSVersion.Version < WdmMinimum);

            if (win7x)
            {
                // 32bit integers are expected to be in little-endian order
                byte[] kaValueWin7 = new byte[12];
                // Seconds become milliseconds. A null value becomes 0 here instead of leaving the
                // OS setting alone. Values above 2147483 seconds overflow and throw
                // OverflowException.
                int eaWinTimeout = checked(timeout.GetValueOrDefault() * 1000);
                int eaWinInterval = checked(interval.GetValueOrDefault() * 1000);

                // The first 4-byte field is only ever 0 or 1, so its bytes 1 to 3 stay zero.
                kaValueWin7[0] = (enabled) ? (byte)1 : (byte)0;
                // Written byte by byte so the order is little-endian on any host. For example, 30
                // s becomes 30000 (0x7530), stored as 0x30, 0x75, 0x00, 0x00.
                kaValueWin7[4] = (byte)(eaWinTimeout & 0xFF);
                kaValueWin7[5] = (byte)((eaWinTimeout >> 8) & 0xFF);
                kaValueWin7[6] = (byte)((eaWinTimeout >> 16) & 0xFF);
                kaValueWin7[7] = (byte)((eaWinTimeout >> 24) & 0xFF);
                kaValueWin7[8] = (byte)(eaWinInterval & 0xFF);
                kaValueWin7[9] = (byte)((eaWinInterval >> 8) & 0xFF);
                kaValueWin7[10] = (byte)((eaWinInterval >> 16) & 0xFF);
                kaValueWin7[11] = (byte)((eaWinInterval >> 24) & 0xFF);

                // retryAttempts is not used on this path.
                socket.IOControl(IOControlCode.KeepAliveValues, kaValueWin7, null);
            }
            else
            {
                // Enables the Socket to send periodic keep-alive transmissions to keep idle TCP/IP connections open
                socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, enabled);

                // A null value skips the call, so the platform's current setting is kept.
                if (timeout != null)
                {
                    socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, timeout.Value);
                }

                if (interval != null)
                {
                    socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, interval.Value);
                }

                if (retryAttempts != null)
                {
                    // The number of attempts is only used by certain operating systems
                    socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveRetryCount, retryAttempts.Value);
                }
            }
        }

        /// <summary>
        /// Disables the TCP Delayed Acknowledgement timer, if it can be supported on the current platform.
        /// If this operation is not supported this method does nothing and returns <c>void</c>.
        /// </summary>
        /// <param name="socket">The socket to operate on.</param>
        /// <exception cref="ArgumentNullException"><paramref name="socket"/> is <c>null</c>.</exception>
        public static void DisableTcpDelayedAck(this System.Net.Sockets.Socket socket)
        {
            Guard.DenyNull(socket, nameof(socket));

            // Non-TCP sockets, and platforms other than Windows, are left unchanged.
            if (socket.ProtocolType == ProtocolType.Tcp)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    try
                    {
                        // Sends OnArgument as the input buffer with an empty output buffer.
                        socket.IOControl(unchecked((int)0x98000017), OnArgument, Array.Empty<byte>());
                    }
                    catch (SocketException)
                    {
                        // The option is not supported by every Windows version; ignore the error
                    }
                }
            }
        }
    }
}
