using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

internal sealed partial class BackupArchiveReader
{
    /// <summary>
    /// Enumerates the database items of the archive: <paramref name="manifestEntryName"/> is the entry of the database manifest.
    /// </summary>
    private static IEnumerable<ScanItem> EnumerateNestedEntries(ZipArchive archive, string manifestEntryName)
        => ReadEntries(archive, manifestEntryName);

    /// <summary>
    /// Gets the name of the archive entry that holds the project file at <paramref name="pathSegments"/>.
    /// </summary>
    internal static string GetFileEntryName(IEnumerable<string> pathSegments)
        => StringLookup.Get(-374815793) + StringLookup.Get(-374808614) + string.Join(StringLookup.Get(-374808614), pathSegments);

    private sealed partial class EntryContext
    {
        public Stream OpenEntry()
        {
            ZipArchiveEntry entry = ArchiveContext.Archive.GetEntry(GetFileEntryName(PathSegments))
                ?? throw new InvalidDataException("The backup file is corrupt: the entry of a project file is missing.");
            return entry.Open();
        }
    }
}
