using Codabix.CodeGenerator.Attributes;

namespace Codabix.SerialPortDevicePlugin
{
    /// <summary>
    /// Defines the different character supported to determine a new line in a stream.
    /// </summary>
    [CodabixType(Name = "EndOfLine", DisplayName = "End of Line (EOL)", Description = "Defines the different character supported to determine a new line in a stream.")]
    internal enum ChannelEndpointEndOfLine
    {
        /// <summary>
        /// Linefeed / Newline Character (\n)
        /// </summary>
        [CodabixTypeValue(Name = "LF", DisplayName = "LF (\\n)", Description = "Linefeed / Newline Character (\\n)")]
        Newline = 0,

        /// <summary>
        /// Carriage Return (\r)
        /// </summary>
        [CodabixTypeValue(Name = "CR", DisplayName = "CR (\\r)", Description = "Carriage Return (\\r)")]
        CarriageReturn = 1,

        /// <summary>
        /// Carriage Return (\r) + Linefeed / Newline Character (\n) = '\r\n'
        /// </summary>
        [CodabixTypeValue(Name = "CR+LF", DisplayName = "CR+LF (\\r\\n)", Description = "Carriage Return (\\r) + Linefeed / Newline Character (\\n) = '\\r\\n'")]
        CarriageReturnNewline = 2,

        /// <summary>
        /// A user defined sequence of characters to indicate the end of a line.
        /// </summary>
        [CodabixTypeValue(Name = "Custom", DisplayName = "Custom", Description = "A user defined sequence of characters to indicate the end of a line.")]
        Custom = 3,
    }
}
