using Codabix.CodeGenerator.Attributes;

namespace Codabix.SerialPortDevicePlugin
{
    /// <summary>
    /// Defines the different stop bits to use to communicate with via serial interfaces.
    /// </summary>
    [CodabixType(Name = "Serial_StopBits", DisplayName = "Serial Stop Bits", Description = "Defines the different stop bits to use to communicate with via serial interfaces.")]
    internal enum ChannelStopBits
    {
        /// <summary>
        /// One stop bit is used.
        /// </summary>
        [CodabixTypeValue(Name = "One", DisplayName = "1 Bit", Description = "One stop bit is used.")]
        One = 1,

        /// <summary>
        /// Two stop bits are used.
        /// </summary>
        [CodabixTypeValue(Name = "Two", DisplayName = "2 Bits", Description = "Two stop bits are used.")]
        Two = 2,

        /// <summary>
        /// 1.5 stop bits are used.
        /// </summary>
        [CodabixTypeValue(Name = "OnePointFive", DisplayName = "1.5 Bits", Description = "1.5 stop bits are used.")]
        OnePointFive = 3,
    }
}
