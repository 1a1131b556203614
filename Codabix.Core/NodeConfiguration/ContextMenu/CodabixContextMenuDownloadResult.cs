/*
 * Result of an action that hands a file to the user. Its content is either raw bytes or a string,
 * with an optional MIME type and file name.
 */
using System;
using System.Diagnostics;

namespace Codabix.NodeConfiguration.ContextMenu
{
    public sealed class CodabixContextMenuDownloadResult : CodabixContextMenuResult
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly byte[]? byteContent;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string? stringUtf8Content;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string? mimeType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string? fileName;

        public byte[]? ByteContent => byteContent;

        public string? StringUtf8Content => stringUtf8Content;

        public string? MimeType => mimeType;

        public string? FileName => fileName;

        public CodabixContextMenuDownloadResult(byte[]? byteContent = null, string? stringUtf8Content = null, string? mimeType = null, string? fileName = null)
        {
            // Exactly one content form must be given. Both null, or both set, throws; for example,
            // passing only a byte array passes the check, while passing a byte array and a string
            // fails it.
            if ((byteContent == null) == (stringUtf8Content == null))
            {
                throw new ArgumentException(CodexNodeConfigurationResources.CodexContextMenuDownloadResultInvalidArguments);
            }

            this.byteContent = byteContent;
            this.stringUtf8Content = stringUtf8Content;
            // MIME type and file name are not validated and may stay null.
            this.mimeType = mimeType;
            this.fileName = fileName;
        }
    }
}
