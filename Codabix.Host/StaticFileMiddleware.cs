/*
 * Handles requests under a path prefix by asking a file resolver for the rest of the path, then
 * writes the file with cache and encoding headers. A request for the bare prefix, or one the
 * resolver reports as having sub levels, is redirected to the folder form. Folder paths try
 * index.html, then index.htm. Resolver exceptions become 403. A request that is not served goes to
 * the next middleware, unless the resolver marked it as inside a folder, which gives 404.
 */
using Codabix.Common;
using Codabix.Host.Web.Middleware.StaticFiles;
using Codabix.HttpHandler;
using Microsoft.AspNetCore.Http;
using System;
using System.Globalization;
using System.Threading.Tasks;
using Lorvirix;

internal static partial class StaticFileMiddleware
{
    private static readonly string[] DefaultDocuments = new string[] { "index.html", "index.htm" };

    private static async Task InvokeAsync(HttpContext context, string pathPrefix, IStaticFileResolver fileResolver, Func<string, bool>? shouldCompress, RequestDelegate next)
    {
        string path = context.Request.Path;
        var codabixContext = new HttpContextAdapter(context);

        // For example, prefix "/static/" with request "/static" redirects instead of being looked
        // up.
        if (pathPrefix.EndsWith("/", StringComparison.Ordinal) && path == pathPrefix.Substring(0, pathPrefix.Length - 1))
        {
            RedirectToFolder(context);
            return;
        }

        (StaticFile? file, bool isFolderContained, bool hasSubLevels) result = default;

        if (path.StartsWith(pathPrefix, StringComparison.Ordinal))
        {
            path = path.Substring(pathPrefix.Length);

            try
            {
                if (path.Length == 0 || path.EndsWith("/", StringComparison.Ordinal))
                {
                    // The first default document found wins and replaces path, so its extension
                    // sets the MIME type.
                    foreach (var defaultDocument in DefaultDocuments)
                    {
                        var candidatePath = path + defaultDocument;
                        result = fileResolver.FindFile(GetDecodedSegments(candidatePath));
                        if (result.file.HasValue)
                        {
                            path = candidatePath;
                            break;
                        }
                    }
                }
                else
                {
                    result = fileResolver.FindFile(GetDecodedSegments(path));
                }
            }
            catch (Exception ex) when (ExceptionExtensions.CanCatch(ex))
            {
                // Only exceptions that CanCatch accepts become 403; all others propagate.
                context.Response.StatusCode = 403;
                return;
            }
        }

        if (result.file.HasValue)
        {
            // The file's stream, if there is one, is disposed when this block ends, whether or not
            // the file was served.
            await using (result.file.Value.Stream)
            {
                var fileName = path;
                int index;
                if ((index = fileName.LastIndexOf('/')) >= 0)
                    fileName = fileName.Substring(index + 1);

                // The lowercased extension, dot included, selects the MIME type. A file with no
                // known type is not served and falls through to the checks below.
                if ((index = fileName.LastIndexOf(".", StringComparison.Ordinal)) >= 0 &&
                    CodabixHttpUtilities.TryGetMimeType(fileName.Substring(index).ToLowerInvariant(), out var mimeType))
                {
                    // If method validation fails, the request still ends here without calling
                    // next.
                    if (CodabixHttpUtilities.ValidateHttpMethod(codabixContext, true))
                        await ServeFileAsync(result.file.Value, mimeType, context, codabixContext, shouldCompress?.Invoke(mimeType) ?? false);

                    return;
                }
            }
        }
        else if (result.hasSubLevels)
        {
            RedirectToFolder(context);
            return;
        }

        // Unless the resolver marked the request as inside one of its folders, later middleware
        // gets a chance to handle it.
        if (!result.isFolderContained)
            await next(context);
        else
            context.Response.StatusCode = 404;
    }

    private static async Task ServeFileAsync(StaticFile fileToServe, string? contentType, HttpContext context, HttpContextAdapter codabixContext, bool skipLastModified)
    {
        var response = context.Response;
        var contentLength = fileToServe.Size;

        if (contentLength != null)
            response.ContentLength = contentLength.Value;

        if (contentType != null)
            response.ContentType = contentType;

        // The shouldCompress result arrives here. When it is true, the response is marked no-cache
        // and no-store. Otherwise it gets an Expires header built from the file date in RFC 1123
        // form.
        if (!skipLastModified)
            response.Headers.Add("Expires", fileToServe.LastModificationDate.ToUniversalTime().ToString("ddd, dd MMM yyyy HH:mm:ss \\G\\M\\T", CultureInfo.InvariantCulture));
        else
            response.Headers.Add("Cache-Control", "no-cache, no-store");

        if (fileToServe.IsGzipCompressed)
            response.Headers.Add("Content-Encoding", "gzip");

        await using var stream = response.Body;

        // In-memory content is written directly; otherwise the stream is sent through
        // CodabixHttpUtilities using the transmit buffer size.
        if (fileToServe.Content != null)
            await stream.WriteAsync(fileToServe.Content);
        else
            await CodabixHttpUtilities.ServeFileAsync(codabixContext, fileToServe.Stream, Constants.TransmitBufferSize, fileToServe.Size);
    }
}
