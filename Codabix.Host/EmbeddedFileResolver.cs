/*
 * Serves static files from the manifest resources of this assembly whose names start with a given
 * namespace. The constructor reads each matching resource fully into memory and keeps the list
 * sorted by ordinal name. FindFile turns URL segments into a dotted resource name and finds it by
 * binary search.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Codabix;
using Codabix.Host.Web.Middleware.StaticFiles;

internal sealed class EmbeddedFileResolver : IStaticFileResolver
{
    /// <summary>
    /// Compares by resource name only, so lookups can pass null content.
    /// </summary>
    private static readonly ComparisonComparer<(string resourceName, byte[] content)> comparer = new((x, y) => string.Compare(x.resourceName, y.resourceName, StringComparison.Ordinal));

    private readonly string resourceNamespace;
    private readonly List<(string resourceName, byte[] content)> inMemoryStaticFiles = new();

    public EmbeddedFileResolver(string resourceNamespace)
    {
        this.resourceNamespace = resourceNamespace;

        var assembly = typeof(EmbeddedFileResolver).Assembly;
        foreach (var resourceName in assembly.GetManifestResourceNames())
        {
            if (resourceName.StartsWith(resourceNamespace, StringComparison.Ordinal))
            {
                using (var resourceStream = assembly.GetManifestResourceStream(resourceName))
                {
                    if (resourceStream.Length > int.MaxValue)
                         throw new NotSupportedException();

                    var source = new byte[resourceStream.Length];
                    int nextIndex = 0, size;
                    // Read may return fewer bytes than asked, so the loop repeats until the buffer
                    // is full or Read returns 0.
                    while (source.Length - nextIndex > 0 && (size = resourceStream.Read(source, nextIndex, source.Length - nextIndex)) > 0)
                        nextIndex += size;

                    var value = (resourceName, source);
                    var index = inMemoryStaticFiles.BinarySearch(value, comparer);

                    // A nonnegative result means the name is already in the list, so a duplicate
                    // name throws.
                    if (index >= 0)
                        throw new InvalidOperationException();

                    // The complement of a negative BinarySearch result is the insertion point that
                    // keeps the list sorted.
                    index = ~index;
                    inMemoryStaticFiles.Insert(index, value);
                }
            }
        }
    }

    public (StaticFile? file, bool isFolderContained, bool hasSubLevels) FindFile(string[] decodedSegments)
    {
        // Path.GetFileName keeps only the last part of each segment and drops any directory parts.
        // The parts are joined with dots, so namespace "Web." and ["css", "site.css"] give
        // "Web.css.site.css".
        var resourceName = resourceNamespace + string.Join(".", decodedSegments.Select(Path.GetFileName));

        StaticFile? file = null;

        var index = inMemoryStaticFiles.BinarySearch((resourceName, null!), comparer);
        if (index >= 0)
        {
            var content = inMemoryStaticFiles[index].content;

            file = new StaticFile
            {
                Content = content,
                Size = content.Length,
                LastModificationDate = new DateTime(2017, 1, 1, 0, 0, 0, DateTimeKind.Utc)
            };
        }
        else
        {
            index = ~index;
            // On a miss, the entry at the insertion point is the next larger name. If it contains
            // the requested name plus a dot, the request is reported as having sub levels.
            if (index < inMemoryStaticFiles.Count && inMemoryStaticFiles[index].resourceName.Contains(resourceName + '.'))
                return (null, false, true);
        }

        return (file, false, false);
    }
}
