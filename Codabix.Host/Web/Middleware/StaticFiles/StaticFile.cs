using System;
using System.IO;

namespace Codabix.Host.Web.Middleware.StaticFiles
{
    /// <summary>
    /// Represents a static file served by the Codabix Host.
    /// </summary>
    public struct StaticFile
    {
        /// <summary>
        /// The file stream.
        /// </summary>
        public Stream Stream { get; set; }

        /// <summary>
        /// The file content.
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// The file size.
        /// </summary>
        public long? Size { get; set; }

        /// <summary>
        /// The last modification date.
        /// </summary>
        public DateTime LastModificationDate { get; set; }

        /// <summary>
        /// Whether the content of this file is Gzip-compressed.
        /// </summary>
        public bool IsGzipCompressed { get; set; }
    }
}
