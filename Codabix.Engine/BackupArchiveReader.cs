/*
 * Reads a backup zip archive from a seekable stream and yields its parts as a lazy sequence of
 * scan items. An index entry inside the archive is parsed first and always yields a data index
 * record, followed by project settings, nested database entries and individual files, each section
 * only when the matching scan option is set. File items carry open-on-demand delegates that reach
 * the archive through a shared holder, and the archive is disposed when enumeration finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;
using Codabix.Configuration;
using Codabix.Engine.Backup;
using Codabix.Security;

internal sealed partial class BackupArchiveReader : BackupSourceBase, IEnumerable<ScanItem>, IEnumerable
{
    /// <summary>
    /// CloseInput makes disposing the XmlReader also close the zip entry stream it was created
    /// over.
    /// </summary>
    private static readonly XmlReaderSettings xmlReaderSettings = new XmlReaderSettings()
    {
        CloseInput = true,
        IgnoreComments = true,
        IgnoreWhitespace = true
    };

    /// <summary>
    /// Flags deciding which sections after the data index record are read and yielded.
    /// </summary>
    private readonly CodabixBackupScanOptions scanOptions;
    private readonly Stream sourceStream;
    /// <summary>
    /// Optional predicate over path segments; when null every listed file is yielded.
    /// </summary>
    private readonly Func<FileInfo, IReadOnlyList<string>, bool> entryFilter;

    public BackupArchiveReader(CodabixBackupScanOptions scanOptions, Stream sourceStream, Func<FileInfo, IReadOnlyList<string>, bool> entryFilter = null)
    {
        this.scanOptions = scanOptions;
        this.sourceStream = sourceStream;
        this.entryFilter = entryFilter;
    }

    /// <summary>
    /// Iterator method, so nothing below runs until the first MoveNext, and the archive stays open
    /// only while enumeration is in progress.
    /// </summary>
    public IEnumerator<ScanItem> GetEnumerator()
    {
        var archiveContext = new ArchiveHolder();

        // ZipArchive in read mode needs to seek to the central directory, so a forward-only stream
        // is rejected up front.
        if (!sourceStream.CanSeek)
            throw new NotSupportedException(StringLookup.Get(-374816239));

        // leaveOpen is true, so disposing the archive leaves the caller's stream open.
        using (archiveContext.Archive = new ZipArchive(sourceStream, ZipArchiveMode.Read, true))
        {
            ZipArchiveEntry indexEntry = archiveContext.Archive.GetEntry(StringLookup.Get(-374816057));
            if (indexEntry == null)
                throw new InvalidDataException(StringLookup.Get(-374816041));

            XDocument document;
            using (XmlReader reader = XmlReader.Create(indexEntry.Open(), xmlReaderSettings))
            {
                document = XDocument.Load(reader);
            }

            string nestedPrefix = null;
            XElement indexElement = document.Element(StringLookup.Get(-374816094));
            int version = int.Parse(indexElement.Attribute(StringLookup.Get(-374816078)).Value, CultureInfo.InvariantCulture);
            // The attribute holds a tick count read with invariant culture and interpreted as UTC.
            var timestamp = new DateTime(long.Parse(indexElement.Attribute(StringLookup.Get(-374815930)).Value, CultureInfo.InvariantCulture), DateTimeKind.Utc);
            string description = indexElement.Attribute(StringLookup.Get(-374815915)).Value;
            string optionsText = indexElement.Attribute(StringLookup.Get(-374815887))?.Value;
            // A missing attribute gives null, so an older index without stored options still
            // loads.
            CodabixBackupScanOptions? storedOptions = optionsText != null
                ? (CodabixBackupScanOptions)long.Parse(optionsText, CultureInfo.InvariantCulture)
                : default(CodabixBackupScanOptions?);

            yield return new DataIndexRecord(new CodabixBackupDataIndex(timestamp, description, version, storedOptions));

            if (scanOptions.IsSet(CodabixBackupScanOptions.ProjectSettings))
            {
                XElement settingsElement = indexElement.Element(StringLookup.Get(-374815969));
                string settingsPath = null;
                string securityPath = null;
                if (settingsElement != null)
                {
                    settingsPath = settingsElement.Attribute(StringLookup.Get(-374816286)).Value;
                    securityPath = settingsElement.Attribute(StringLookup.Get(-374815967))?.Value;
                }

                if (settingsPath != null)
                {
                    // Security data is optional; when its path or entry is absent, an empty
                    // security object stands in and the record reports that none was found.
                    CodabixPasswordSecurity passwordSecurity = null;
                    if (securityPath != null)
                    {
                        ZipArchiveEntry securityEntry = archiveContext.Archive.GetEntry(securityPath);
                        if (securityEntry != null)
                        {
                            using (Stream securityStream = securityEntry.Open())
                            {
                                passwordSecurity = CodabixPasswordSecurity.LoadFromStream(securityStream);
                            }
                        }
                    }

                    bool hasPasswordSecurity = passwordSecurity is not null;
                    if (passwordSecurity is null)
                        passwordSecurity = new CodabixPasswordSecurity(false);

                    // A settings path with no matching entry yields nothing for this section
                    // rather than failing.
                    ZipArchiveEntry settingsEntry = archiveContext.Archive.GetEntry(settingsPath);
                    if (settingsEntry != null)
                    {
                        var projectSettings = new CodabixProjectSettings(passwordSecurity);
                        using (Stream settingsStream = settingsEntry.Open())
                        {
                            projectSettings.Load(settingsStream);
                        }

                        yield return new ProjectSettingsRecord(projectSettings, hasPasswordSecurity);
                    }
                }
            }

            if (scanOptions.IsSet(CodabixBackupScanOptions.Database))
            {
                XElement databaseElement = indexElement.Element(StringLookup.Get(-374816290));
                if (databaseElement != null)
                    nestedPrefix = databaseElement.Attribute(StringLookup.Get(-374816286)).Value;

                // The prefix stays null unless the index has the element, in which case the
                // database section is skipped.
                if (nestedPrefix != null)
                {
                    foreach (ScanItem item in EnumerateNestedEntries(archiveContext.Archive, nestedPrefix))
                        yield return item;
                }
            }

            if (scanOptions.IsSet(CodabixBackupScanOptions.Files))
            {
                XElement filesElement = indexElement.Element(StringLookup.Get(-374815793));
                if (filesElement != null)
                {
                    foreach (XElement fileElement in filesElement.Elements(StringLookup.Get(-374815781)))
                    {
                        // A fresh context per file gives each delegate its own segments instead of
                        // sharing one loop variable.
                        var entryContext = new EntryContext();
                        entryContext.ArchiveContext = archiveContext;
                        string path = fileElement.Attribute(StringLookup.Get(-374816358)).Value;
                        entryContext.PathSegments = path.Split(StringLookup.Get(-374808614), StringSplitOptions.None);

                        // The filter receives null for the FileInfo argument, since archive
                        // entries have no file on disk.
                        bool accepted = entryFilter == null || entryFilter(null, entryContext.PathSegments);
                        if (!accepted)
                            continue;

                        // The entry is opened by the delegate, not here, so unused files cost no
                        // reads.
                        yield return new StreamProvider(new Func<Stream>(entryContext.OpenEntry), entryContext.PathSegments);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Wraps the archive reference so every entry context can share it.
    /// </summary>
    private sealed class ArchiveHolder
    {
        public ZipArchive Archive;
    }

    private sealed partial class EntryContext
    {
        public string[] PathSegments;
        public ArchiveHolder ArchiveContext;
    }
}
