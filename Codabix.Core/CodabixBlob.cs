/*
 * Holds binary data with an optional media type and file name, both fixed at construction. All
 * constructors end in the three-argument one, which accepts a null media type but rejects any
 * other that does not match mediaTypeRegex. ToString and ToDataUrl render the stored bytes for
 * display and for embedding.
 */
namespace Codabix
{
    using System;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using Lorvirix;

    public sealed class CodabixBlob : CodabixArrayBase<byte>
    {
        // An empty blob.
        public CodabixBlob() : this(Array.Empty<byte>())
        {
        }

        public CodabixBlob(byte[] value) : this(value, null, null)
        {
        }

        public CodabixBlob(byte[] value, string mediaType, string fileName) : base(value)
        {
            this.mediaType = mediaType;
            this.fileName = fileName;

            if (mediaType != null && !CodabixBlob.mediaTypeRegex.IsMatch(mediaType))
            {
                throw new ArgumentException($"exception occurred while applying regular expression '{CodabixBlob.mediaTypeRegex}'");
            }
        }

        public const int MaxValueStringAndBlobLength = 1000000;

        /// <summary>
        /// Accepts only text/ or application/ types, optionally followed by parameters whose values
        /// are tokens or quoted strings: "text/plain; charset=utf-8" matches, "image/png" does not.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Regex mediaTypeRegex = new Regex(@"^(?:text|application)/(?:[\w\-\+]|\.)+(?:;\s*(?:[\w\-\+]|\.)+=(?:""(?:[^""]|\\"")+?""|(?:[\w\-\+]|\.)+))*$", RegexOptions.Singleline);

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string mediaType;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string fileName;

        public string MediaType
        {
            get
            {
                return this.mediaType;
            }
        }

        public string FileName
        {
            get
            {
                return this.fileName;
            }
        }

        public override string ToString()
        {
            return (this.fileName ?? "?") + (this.mediaType is null ? string.Empty : " (" + this.mediaType + ")") + " [" + this.value.Length;
        }

        public string ToDataUrl()
        {
            // Example: media type "text/plain" and bytes { 0x41 } give
            // "data:text/plain;base64,QQ==". A null media type concatenates as empty, giving
            // "data:;base64," followed by the data.
            return "data:" + this.mediaType + ";base64," + Convert.ToBase64String(this.value);
        }
    }
}
