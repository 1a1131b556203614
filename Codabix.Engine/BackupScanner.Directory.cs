using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

internal sealed partial class BackupScanner : BackupSourceBase, IEnumerable<ScanItem>, IEnumerable {
    private IEnumerable<ScanItem> EnumerateDirectory(DirectoryInfo directory, List<string> path) {
        foreach (FileInfo file in directory.EnumerateFiles()) {
            if ((file.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden)
                continue;
            path.Add(file.Name);
            yield return new StreamProvider(() => file.OpenRead(), path.ToArray());
            path.RemoveAt(path.Count - 1);
        }

        foreach (DirectoryInfo subdirectory in directory.EnumerateDirectories()) {
            path.Add(subdirectory.Name);
            foreach (ScanItem item in this.EnumerateDirectory(subdirectory, path))
                yield return item;
            path.RemoveAt(path.Count - 1);
        }
    }
}
