/*
 * Offers a string writer that reports a chosen Encoding instead of the UTF-16 encoding
 * System.IO.StringWriter reports by default. Code that writes an encoding declaration through the
 * writer then names the given encoding.
 */
using System.Diagnostics;
using System.Text;
using Lorvirix;

namespace Codabix.IO
{
    public class StringWriter : System.IO.StringWriter
    {
        #region Fields
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Encoding encoding;
        #endregion

        #region Objektkonstruktion
        public StringWriter(Encoding encoding)
        {
            Guard.DenyNull(encoding, "encoding", false);

            this.encoding = encoding;
        }
        #endregion

        #region Öffentliche Eigenschaften
        public override Encoding Encoding
        {
            get
            {
                return this.encoding;
            }
        }
        #endregion
    }
}
