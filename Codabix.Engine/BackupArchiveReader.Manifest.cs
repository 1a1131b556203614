/*
 * Reads a backup zip archive as a lazy stream of scan items, in a fixed order. A manifest entry
 * names a targets entry and one entry per table. The stream yields a StoreHandle with the table
 * names, then a DatabaseTarget for each target element, then for each table a ScanSource with its
 * columns followed by a ValueRow per row. Because the method is an iterator, nothing is read until
 * enumeration starts. Each table entry's stream stays open while its rows are being yielded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Codabix.Common;

internal sealed partial class BackupArchiveReader : BackupSourceBase, IEnumerable<ScanItem>, IEnumerable {
    /// <summary>
    /// Numeric attributes are parsed with the invariant culture, so an archive reads the same
    /// whatever the current locale. A table entry whose element layout differs from what is
    /// expected raises XmlException.
    /// </summary>
    private static IEnumerable<ScanItem> ReadEntries(ZipArchive archive, string manifestEntryName) {
        XDocument manifest;
        using (XmlReader reader = XmlReader.Create(archive.GetEntry(manifestEntryName).Open(), xmlReaderSettings))
            manifest = XDocument.Load(reader);

        XElement root = manifest.Element(StringLookup.kz(-374816290));
        string targetsEntryName = root.Element(StringLookup.kz(-374808667)).Attribute(StringLookup.kz(-374816286)).Value;
        XElement tablesElement = root.Element(StringLookup.kz(-374816259));
        // Pairs of table name and entry name, in manifest order. The names feed the StoreHandle,
        // and the same order later decides which table entry is read first.
        List<(string, string)> tables = new List<(string, string)>();
        foreach (XElement table in tablesElement.Elements(StringLookup.kz(-374816370)))
            tables.Add((table.Attribute(StringLookup.kz(-374816358)).Value, table.Attribute(StringLookup.kz(-374816286)).Value));

        // This is yielded before the targets entry is opened, so the consumer learns the table
        // list before anything else.
        yield return new StoreHandle(new PathSource(tables.Select(t => t.Item1)));

        XDocument targets;
        using (XmlReader reader = XmlReader.Create(archive.GetEntry(targetsEntryName).Open(), xmlReaderSettings))
            targets = XDocument.Load(reader);

        XElement targetsRoot = targets.Element(StringLookup.kz(-374816367));
        foreach (XElement target in targetsRoot.Elements(StringLookup.kz(-374808667))) {
            DatabaseKind kind;
            XAttribute kindAttribute = target.Attribute(StringLookup.kz(-374816351));
            // When the kind attribute is absent, the kind falls back to the enum's default (value
            // 0) instead of failing.
            if (kindAttribute == null)
                kind = default;
            else
                kind = (DatabaseKind) int.Parse(kindAttribute.Value, CultureInfo.InvariantCulture);
            yield return new DatabaseTarget(kind, target.Attribute(StringLookup.kz(-374816358)).Value, long.Parse(target.Attribute(StringLookup.kz(-374816332)).Value, CultureInfo.InvariantCulture));
        }

        foreach ((string name, string entryName) in tables) {
            ZipArchiveEntry entry = archive.GetEntry(entryName);
            using (XmlReader reader = XmlReader.Create(entry.Open(), xmlReaderSettings)) {
                reader.MoveToContent();
                // The root of a table entry must be the element named by this lookup; any other
                // root rejects the whole entry.
                if (reader.NodeType != XmlNodeType.Element || !(reader.Name == StringLookup.kz(-374816370)))
                    throw new XmlException();
                DatabaseKind kind;
                if (!reader.MoveToAttribute(StringLookup.kz(-374816351)) || !reader.ReadAttributeValue())
                    kind = default;
                else
                    kind = (DatabaseKind) int.Parse(reader.Value, CultureInfo.InvariantCulture);
                // Only the presence of this attribute is checked; a table element without it is
                // rejected.
                if (!reader.MoveToAttribute(StringLookup.kz(-374816192)) || !reader.ReadAttributeValue())
                    throw new XmlException();
                // Returns from the attribute to the element node, so that ReadStartElement
                // consumes the table start tag.
                reader.MoveToElement();
                reader.ReadStartElement();

                List<ColumnDefinition> columns = new List<ColumnDefinition>();
                // IsEmptyElement must be read before ReadStartElement moves past the tag. A
                // self-closing element has no end tag, so calling ReadEndElement on it would fail.
                bool columnsEmpty = reader.IsEmptyElement;
                reader.ReadStartElement(StringLookup.kz(-374816176));
                // The loop stops at the first node that is not an element, normally the end tag of
                // the columns element.
                while (reader.NodeType == XmlNodeType.Element) {
                    if (!(reader.Name == StringLookup.kz(-374816158)))
                        throw new XmlException();
                    string? columnName = null;
                    string? columnType = null;
                    // Attributes may come in any order, and unknown ones are ignored. Both the
                    // name and the type attribute are required.
                    if (reader.MoveToFirstAttribute()) {
                        do {
                            if (reader.Name == StringLookup.kz(-374816358))
                                columnName = reader.Value;
                            else if (reader.Name == StringLookup.kz(-374816129))
                                columnType = reader.Value;
                        }
                        while (reader.MoveToNextAttribute());
                    }
                    if (columnName == null || columnType == null)
                        throw new XmlException();
                    // Enum.Parse<DbType> matches the type name case-sensitively and throws for a
                    // name it does not know.
                    columns.Add(new ColumnDefinition(columnName, Enum.Parse<DbType>(columnType)));
                    reader.MoveToElement();
                    bool columnEmpty = reader.IsEmptyElement;
                    reader.ReadStartElement();
                    if (!columnEmpty)
                        reader.ReadEndElement();
                }
                if (!columnsEmpty)
                    reader.ReadEndElement();

                // The descriptor is yielded before any rows, so consumers know the column layout
                // before the first ValueRow arrives.
                yield return new ScanSource(new DatabaseDescriptor(kind, name, columns));

                reader.MoveToContent();
                bool rowsEmpty = reader.IsEmptyElement;
                reader.ReadStartElement(StringLookup.kz(-374816246));
                // One dictionary is reused and cleared for each row. If a value name repeats
                // within a row, the last value wins.
                Dictionary<string, string?> values = new Dictionary<string, string?>();
                while (reader.NodeType == XmlNodeType.Element) {
                    values.Clear();
                    bool rowEmpty = reader.IsEmptyElement;
                    reader.ReadStartElement(StringLookup.kz(-374816252));
                    while (reader.NodeType == XmlNodeType.Element) {
                        if (!(reader.Name == StringLookup.kz(-374812283)))
                            throw new XmlException();
                        string? valueName = null;
                        string? valueText = null;
                        if (reader.MoveToFirstAttribute()) {
                            do {
                                if (reader.Name == StringLookup.kz(-374816358))
                                    valueName = reader.Value;
                                else if (reader.Name == StringLookup.kz(-374816332))
                                    valueText = reader.Value;
                            }
                            while (reader.MoveToNextAttribute());
                        }
                        reader.MoveToElement();
                        bool valueEmpty = reader.IsEmptyElement;
                        reader.ReadStartElement();
                        if (!valueEmpty)
                            reader.ReadEndElement();
                        // A value element without a name attribute gives a null key, which makes
                        // the Dictionary indexer throw ArgumentNullException.
                        values[valueName!] = valueText;
                    }
                    if (!rowEmpty)
                        reader.ReadEndElement();

                    // Values are arranged in column order, not document order. For columns A and B
                    // and a row holding only B, A is built from FromText(type, null).
                    List<object> row = new List<object>(columns.Count);
                    for (int i = 0; i < columns.Count; ++i) {
                        ColumnDefinition column = columns[i];
                        values.TryGetValue(column.GetName(), out string? text);
                        row.Add(ValueConverter.FromText(column.GetDataType(), text));
                    }
                    yield return new ValueRow(row);
                }
                if (!rowsEmpty)
                    reader.ReadEndElement();
                // Consumes the closing tag of the table element that was opened at the
                // ReadStartElement above.
                reader.ReadEndElement();
            }
        }
    }
}
