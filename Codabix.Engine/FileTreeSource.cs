/*
 * Walks a directory tree depth-first and yields a FileEntry for each non-hidden file, with a
 * directory's files coming before its subdirectories. One shared path list is pushed and popped
 * around each step and copied per entry, so each entry keeps its own path relative to the start.
 * Hidden directories are still descended.
 */
using System.Collections.Generic;
using System.IO;

#nullable enable

internal sealed partial class FileTreeSource : EntrySource, IEnumerable<ContentItem>
{
    private IEnumerable<ContentItem> EnumerateDirectory(DirectoryInfo directory, List<string> path)
    {
        foreach (FileInfo file in directory.EnumerateFiles())
        {
            if ((file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                continue;
            path.Add(file.Name);

            // The file is opened only when the delegate is invoked.
            yield return new FileEntry(() => file.OpenRead(), path.ToArray());
            path.RemoveAt(path.Count - 1);
        }

        foreach (DirectoryInfo subdirectory in directory.EnumerateDirectories())
        {
            path.Add(subdirectory.Name);
            foreach (ContentItem item in EnumerateDirectory(subdirectory, path))
            {
                yield return item;
            }
            path.RemoveAt(path.Count - 1);
        }
    }
}
