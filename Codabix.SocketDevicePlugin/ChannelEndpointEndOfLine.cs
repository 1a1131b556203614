/*
 * Lists the line-ending choices used to find where a line ends in a stream, with Codabix
 * attributes for display. Three members are fixed sequences (LF, CR, CR+LF). Custom (3) stands for
 * a user-defined character sequence that has to be supplied elsewhere.
 */
namespace Codabix.SocketDevicePlugin {
    [global::Codabix.CodabixTypeAttribute(Name = "EndOfLine", DisplayName = "End of Line (EOL)", Description = "Defines the different character supported to determine a new line in a stream.")]
    internal enum ChannelEndpointEndOfLine : int {
        [global::Codabix.CodabixTypeValueAttribute(Name = "LF", DisplayName = "LF (\\n)", Description = "Linefeed / Newline Character (\\n)")]
        Newline = 0, 
        [global::Codabix.CodabixTypeValueAttribute(Name = "CR", DisplayName = "CR (\\r)", Description = "Carriage Return (\\r)")]
        CarriageReturn = 1, 
        [global::Codabix.CodabixTypeValueAttribute(Name = "CR+LF", DisplayName = "CR+LF (\\r\\n)", Description = "Carriage Return (\\r) + Linefeed / Newline Character (\\n) = '\\r\\n'")]
        CarriageReturnNewline = 2, 
        [global::Codabix.CodabixTypeValueAttribute(Name = "Custom", DisplayName = "Custom", Description = "A user defined sequence of characters to indicate the end of a line.")]
        Custom = 3, 
    }
}
