using System;
using System.IO;
using Codabix.Host.Web.Middleware.StaticFiles;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;

internal static partial class StaticFileMiddleware
{
    /// <summary>
    /// Adds a middleware that serves the files of <paramref name="fileResolver"/> under the URL path <paramref name="pathPrefix"/>
    /// (which ends with "/"): the default document for a folder, a redirect to "folder/" for a folder requested without the
    /// slash, 404 for a path the resolver claims but has no file for, else the next middleware. A request whose path
    /// <paramref name="checkRequestPathCanBeHandled"/> refuses goes to the next middleware. The files get an Expires header.
    /// </summary>
    public static void UseSpaStaticFiles(IApplicationBuilder app, IStaticFileResolver fileResolver, string pathPrefix, Func<string, bool>? checkRequestPathCanBeHandled)
    {
        app.Use(next => context => checkRequestPathCanBeHandled?.Invoke(context.Request.Path) == false
            ? next(context)
            : InvokeAsync(context, pathPrefix, fileResolver, null, next));
    }

    /// <summary>
    /// Splits a URL path (below the prefix) into its URL-decoded segments.
    /// </summary>
    /// <exception cref="ArgumentException">A segment is empty, "." or "..", or holds a character a file name cannot have.</exception>
    private static string[] GetDecodedSegments(string path)
    {
        var segments = path.Split('/');

        for (var i = 0; i < segments.Length; i++)
        {
            var segment = Uri.UnescapeDataString(segments[i]);

            if (segment.Length == 0 || segment == "." || segment == ".." || segment.IndexOfAny(InvalidSegmentChars) >= 0)
                throw new ArgumentException("invalid path segment", nameof(path));

            segments[i] = segment;
        }

        return segments;
    }

    private static readonly char[] InvalidSegmentChars = ['/', '\\', ':', .. Path.GetInvalidFileNameChars()];

    /// <summary>
    /// Redirects a folder requested without its trailing slash to "folder/" (query string kept).
    /// </summary>
    private static void RedirectToFolder(HttpContext context)
    {
        var request = context.Request;
        context.Response.Redirect(request.PathBase + request.Path + "/" + request.QueryString, false);
    }
}
