using Codabix.CodeGenerator.Attributes;

namespace Codabix.SerialPortDevicePlugin
{
    /// <summary>
    /// Defines the different character encodings supported when converting binary information to its string representation and vice versa.
    /// </summary>
    [CodabixType(Name = "String_Encoding", DisplayName = "String Encoding", Description = "Defines the different character encodings supported when converting binary information to its string representation and vice versa.")]
    internal enum ChannelEndpointEncoding
    {
        /// <summary>
        /// US-ASCII
        /// </summary>
        [CodabixTypeValue(Name = "us-ascii", DisplayName = "US-ASCII", Description = "US-ASCII")]
        UsAscii = 20127,

        /// <summary>
        /// ISO/IEC 8859-1 (Latin-1)
        /// </summary>
        [CodabixTypeValue(Name = "iso-8859-1", DisplayName = "ISO-8859-1", Description = "ISO/IEC 8859-1 (Latin-1)")]
        IsoLatin1 = 28591,

        /// <summary>
        /// Unicode (UTF-8)
        /// </summary>
        [CodabixTypeValue(Name = "utf-8", DisplayName = "UTF-8", Description = "Unicode (UTF-8)")]
        Unicode8 = 65001,

        /// <summary>
        /// Unicode (UTF-16)
        /// </summary>
        [CodabixTypeValue(Name = "utf-16", DisplayName = "UTF-16", Description = "Unicode (UTF-16)")]
        Unicode16 = 1200,

        /// <summary>
        /// Unicode (UTF-16, Big-Endian)
        /// </summary>
        [CodabixTypeValue(Name = "utf-16BE", DisplayName = "UTF-16BE", Description = "Unicode (UTF-16, Big-Endian)")]
        Unicode16BE = 1201,

        /// <summary>
        /// Unicode (UTF-32)
        /// </summary>
        [CodabixTypeValue(Name = "utf-32", DisplayName = "UTF-32", Description = "Unicode (UTF-32)")]
        Unicode32 = 12000,

        /// <summary>
        /// Unicode (UTF-32, Big-Endian)
        /// </summary>
        [CodabixTypeValue(Name = "utf-32BE", DisplayName = "UTF-32BE", Description = "Unicode (UTF-32, Big-Endian)")]
        Unicode32BE = 12001,

        /// <summary>
        /// Unicode (UTF-7)
        /// </summary>
        [CodabixTypeValue(Name = "utf-7", DisplayName = "UTF-7", Description = "Unicode (UTF-7)")]
        Unicode7 = 65000,
    }
}
