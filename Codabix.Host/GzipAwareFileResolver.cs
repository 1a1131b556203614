/*
 * Wraps another resolver and, when no file is found, retries with ".gz" added to the last segment.
 * A hit is flagged as gzip-compressed so it can be sent with a gzip content encoding.
 */
using System;
using Codabix.Host.Web.Middleware.StaticFiles;

internal sealed class GzipAwareFileResolver : IStaticFileResolver
{
    private readonly IStaticFileResolver resolver;

    public GzipAwareFileResolver(IStaticFileResolver resolver)
    {
        this.resolver = resolver;
    }

    public (StaticFile? file, bool isFolderContained, bool hasSubLevels) FindFile(string[] decodedSegments)
    {
        var result = resolver.FindFile(decodedSegments);

        if (result.file == null)
        {
            var newSegments = new string[decodedSegments.Length];
            Array.Copy(decodedSegments, newSegments, decodedSegments.Length);
            newSegments[newSegments.Length - 1] = $"{newSegments[newSegments.Length - 1]}.gz";

            var gzipResult = resolver.FindFile(newSegments);

            if (gzipResult.file != null)
            {
                // StaticFile is a value type, so the flag is set on a local copy and written back
                // into the result.
                var file = gzipResult.file.Value;
                file.IsGzipCompressed = true;
                gzipResult.file = file;
                return gzipResult;
            }
        }
        
        // When both lookups miss, the first result is returned with its folder flags.
        return result;
    }
}
