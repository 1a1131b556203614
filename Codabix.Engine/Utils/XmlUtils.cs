/*
 * Escapes text for XML. Markup characters become entity references, quotes only when requested,
 * and characters outside the allowed set become U+FFFD. A builder is created only at the first
 * character that needs changing, so unchanged input comes back as the same string.
 */
using System.Buffers;
using System.Linq;
using System.Text;
using System.Runtime.CompilerServices;

namespace Codabix.Utils
{
    public static class XmlUtils
    {
        /// <summary>
        /// Leaves both quote characters literal.
        /// </summary>
        public static string EncodeXmlText(string input)
        {
            return EncodeXml(input, false);
        }

        public static string EncodeXml(string input, bool encodeQuotes = true)
        {
            // Stays null until needed, and then the unchanged prefix is copied in. Example: "a<b"
            // starts the builder with "a", appends "&lt;" and then "b".
            StringBuilder sb = null;
            // A null input throws NullReferenceException here, and an empty input is returned as
            // is.
            for (var i = 0; i < input.Length; i++)
            {
                char ch = input[i];
                string xmlSequence = ch == '<' ? "&lt;" :
                    ch == '>' ? "&gt;" :
                    ch == '&' ? "&amp;" :
                    ch == '"' && encodeQuotes ? "&quot;" :
                    ch == '\'' && encodeQuotes ? "&apos;" :
                    null;

                bool validChar = IsValidXMLChar(ch);
                if (xmlSequence != null || !validChar)
                {
                    if (sb == null)
                    {
                        sb = new StringBuilder(input.Length);
                        sb.Append(input, 0, i);
                    }
                }

                if (xmlSequence != null)
                {
                    sb.Append(xmlSequence);
                }
                else if (sb != null)
                {
                    sb.Append(validChar ? ch : '\uFFFD'); // "Replacement Character" (U+FFFD)
                }
            }

            return (sb != null) ? sb.ToString() : input;
        }

        /// <summary>
        /// Works per UTF-16 unit. It accepts tab, LF, CR and U+0020 through U+FFFD, so surrogate
        /// halves pass, while other control characters and U+FFFE or U+FFFF fail.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsValidXMLChar(char c) =>
            c == '\t' ||
            c == '\n' ||
            c == '\r' ||
            (c >= ' ' && c <= '\uFFFD'); // Replacement Character as last (U+FFFD)
    }
}
