/*
 * Lists the character encodings a user can pick for turning bytes into strings and back. Each
 * member carries Codabix attributes giving its stored name, display name and description. The
 * numeric values are the standard code-page identifiers, such as 65001 for UTF-8 and 1200 for
 * little-endian UTF-16. This lets a selected value serve directly as a code page. The plain UTF-16
 * and UTF-32 entries are the little-endian forms, and separate BE members cover big-endian.
 */
namespace Codabix.SocketDevicePlugin {
    [global::Codabix.CodabixTypeAttribute(Name = "String_Encoding", DisplayName = "String Encoding", Description = "Defines the different character encodings supported when converting binary information to its string representation and vice versa.")]
    internal enum ChannelEndpointEncoding : int {
        [global::Codabix.CodabixTypeValueAttribute(Name = "us-ascii", DisplayName = "US-ASCII", Description = "US-ASCII")]
        UsAscii = 20127,
        [global::Codabix.CodabixTypeValueAttribute(Name = "iso-8859-1", DisplayName = "ISO-8859-1", Description = "ISO/IEC 8859-1 (Latin-1)")]
        IsoLatin1 = 28591,
        [global::Codabix.CodabixTypeValueAttribute(Name = "utf-8", DisplayName = "UTF-8", Description = "Unicode (UTF-8)")]
        Unicode8 = 65001,
        [global::Codabix.CodabixTypeValueAttribute(Name = "utf-16", DisplayName = "UTF-16", Description = "Unicode (UTF-16)")]
        Unicode16 = 1200,
        [global::Codabix.CodabixTypeValueAttribute(Name = "utf-16BE", DisplayName = "UTF-16BE", Description = "Unicode (UTF-16, Big-Endian)")]
        Unicode16BE = 1201,
        [global::Codabix.CodabixTypeValueAttribute(Name = "utf-32", DisplayName = "UTF-32", Description = "Unicode (UTF-32)")]
        Unicode32 = 12000,
        [global::Codabix.CodabixTypeValueAttribute(Name = "utf-32BE", DisplayName = "UTF-32BE", Description = "Unicode (UTF-32, Big-Endian)")]
        Unicode32BE = 12001,
        [global::Codabix.CodabixTypeValueAttribute(Name = "utf-7", DisplayName = "UTF-7", Description = "Unicode (UTF-7)")]
        Unicode7 = 65000,
    }
}
