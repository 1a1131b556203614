using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Codabix.HttpHandler
{
    /// <summary>
    /// Helpers for answering HTTP requests through the <see cref="ICodabixHttpContext"/> abstraction
    /// (used by the engine's handlers, the host's static files and plugins).
    /// </summary>
    public static class CodabixHttpUtilities
    {
        /// <summary>
        /// The HTTP methods the engine's handlers and the static files answer.
        /// </summary>
        private static readonly string[] allowedHttpMethods = { "GET", "HEAD", "POST", "OPTIONS" };

        /// <summary>
        /// Media types by file extension (lower case, with the leading dot).
        /// </summary>
        private static readonly Dictionary<string, string> mimeTypes = new Dictionary<string, string>(StringComparer.Ordinal)
        {
            { ".html", "text/html" },
            { ".htm", "text/html" },
            { ".css", "text/css" },
            { ".js", "text/javascript" },
            { ".mjs", "text/javascript" },
            { ".json", "application/json" },
            { ".map", "application/json" },
            { ".webmanifest", "application/manifest+json" },
            { ".xml", "application/xml" },
            { ".txt", "text/plain" },
            { ".csv", "text/csv" },
            { ".log", "text/plain" },
            { ".pdf", "application/pdf" },
            { ".zip", "application/zip" },
            { ".gz", "application/gzip" },
            { ".wasm", "application/wasm" },
            { ".png", "image/png" },
            { ".jpg", "image/jpeg" },
            { ".jpeg", "image/jpeg" },
            { ".gif", "image/gif" },
            { ".bmp", "image/bmp" },
            { ".webp", "image/webp" },
            { ".svg", "image/svg+xml" },
            { ".ico", "image/x-icon" },
            { ".woff", "font/woff" },
            { ".woff2", "font/woff2" },
            { ".ttf", "font/ttf" },
            { ".otf", "font/otf" },
            { ".eot", "application/vnd.ms-fontobject" },
            { ".mp3", "audio/mpeg" },
            { ".wav", "audio/wav" },
            { ".mp4", "video/mp4" },
            { ".webm", "video/webm" },
            { ".cbx", "application/octet-stream" },
            { ".bin", "application/octet-stream" },
        };

        /// <summary>
        /// Gets the media type for a file extension (lower case, with the leading dot, e.g. ".html").
        /// </summary>
        /// <returns><see langword="true"/> if the extension is known.</returns>
        public static bool TryGetMimeType(string extension, out string mimeType)
        {
            if (extension != null && mimeTypes.TryGetValue(extension, out var value))
            {
                mimeType = value;
                return true;
            }

            mimeType = null!;
            return false;
        }

        /// <summary>
        /// Gets the media type for a file extension (with the leading dot), or <see langword="null"/> if it is unknown.
        /// </summary>
        public static string? GetMimeType(string extension)
        {
            return TryGetMimeType(extension?.ToLowerInvariant()!, out var mimeType) ? mimeType : null;
        }

        /// <summary>
        /// Checks that the request uses a method the handlers answer (GET, HEAD, POST, OPTIONS).
        /// </summary>
        /// <param name="context">The request context.</param>
        /// <param name="setErrorResponse">Whether to answer a refused request with 405 Method Not Allowed.</param>
        /// <returns><see langword="true"/> if the request may be handled.</returns>
        public static bool ValidateHttpMethod(ICodabixHttpContext<ICodabixHttpRequest, ICodabixHttpResponse> context, bool setErrorResponse)
        {
            string method = context.Request.HttpMethod;
            foreach (var allowed in allowedHttpMethods)
            {
                if (string.Equals(method, allowed, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            if (setErrorResponse && !context.Response.HasStarted)
            {
                context.Response.StatusCode = HttpStatusCode.MethodNotAllowed;
                context.Response.AppendHeader("Allow", string.Join(", ", allowedHttpMethods));
            }

            return false;
        }

        /// <summary>
        /// Copies <paramref name="length"/> bytes (or everything up to the end, if <see langword="null"/>) of
        /// <paramref name="source"/> to the response body. Headers are left to the caller.
        /// </summary>
        public static async Task ServeFileAsync(ICodabixHttpContext<ICodabixHttpRequest, ICodabixHttpResponse> context, Stream source, int bufferSize, long? length)
        {
            var cancellationToken = context.RequestAborted;
            var output = context.Response.Body;
            byte[] buffer = ArrayPool<byte>.Shared.Rent(bufferSize);
            try
            {
                long remaining = length ?? long.MaxValue;
                while (remaining > 0)
                {
                    int count = await source.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, remaining)), cancellationToken).ConfigureAwait(false);
                    if (count == 0)
                        break;

                    await output.WriteAsync(buffer.AsMemory(0, count), cancellationToken).ConfigureAwait(false);
                    remaining -= count;
                }

                await output.FlushAsync(cancellationToken).ConfigureAwait(false);
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(buffer);
            }
        }

        /// <summary>
        /// Answers the request with the content of a file; with <paramref name="downloadFileName"/> the browser is told
        /// to save it under that name. A missing file is answered with 404 Not Found.
        /// </summary>
        public static async Task ServeStaticFileAsync(ICodabixHttpContext<ICodabixHttpRequest, ICodabixHttpResponse> context, string filePath, int bufferSize, string? contentType, string? downloadFileName)
        {
            var response = context.Response;
            FileStream file;
            try
            {
                file = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete, bufferSize, true);
            }
            catch (Exception ex) when (ex is FileNotFoundException || ex is DirectoryNotFoundException)
            {
                response.StatusCode = HttpStatusCode.NotFound;
                return;
            }

            await using (file)
            {
                response.ContentType = contentType ?? "application/octet-stream";
                response.ContentLength = file.Length;
                if (downloadFileName != null)
                    response.SetContentDispositionAttachmentFilename(downloadFileName);

                await using (response.Body)
                {
                    await ServeFileAsync(context, file, bufferSize, file.Length).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Sets the Content-Disposition header so that the browser saves the body as a file with the given name.
        /// </summary>
        public static void SetContentDispositionAttachmentFilename(this ICodabixHttpResponse response, string fileName)
        {
            var asciiName = new StringBuilder(fileName.Length);
            foreach (char ch in fileName)
                asciiName.Append(ch < 0x20 || ch > 0x7E || ch == '"' || ch == '\\' ? '_' : ch);

            response.AppendHeader("Content-Disposition", $"attachment; filename=\"{asciiName}\"; filename*=UTF-8''{Uri.EscapeDataString(fileName)}");
        }
    }
}
