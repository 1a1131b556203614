using System.Runtime.InteropServices;

namespace Codabix.Common
{
    /// <summary>
    /// Configuration variable definitions for <c>BeltanixEngine</c>.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Engine name displayed within the type browser or whenever the engine name is required.
        /// </summary>
        public const string EngineName = "Beltanix";

        /// <summary>
        /// Engine description displayed within the type browser or whenever a description or brief is required.
        /// </summary>
        public const string EngineDescription = "Beltanix Engine";

        /// <summary>
        /// Value preceding the version number of the engine and the result of <see cref="Commons.GetPlatformDescription" />.
        /// </summary>
        public const string HostProductVariant = null;

        /// <summary>
        /// The filename of the log file used to log runtime console errors and info.
        /// </summary>
        public const string RuntimeLogFilename = "BeltanixLog.txt";

        /// <summary>
        /// Pre-defined receive buffer size meant for sockets
        /// </summary>
        public static readonly int ReceiveBufferSize;

        /// <summary>
        /// Pre-defined transmit buffer size meant for sockets
        /// </summary>
        public static readonly int TransmitBufferSize;

        static Constants()
        {
            if (RuntimeInformation.ProcessArchitecture == Architecture.Arm)
            {
                ReceiveBufferSize = 8192;
                TransmitBufferSize = 16384;
            }
            else
            {
                ReceiveBufferSize = 32768;
                TransmitBufferSize = 65536;
            }
        }
    }
}
