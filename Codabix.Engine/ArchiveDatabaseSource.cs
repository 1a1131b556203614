/*
 * Reads a zip archive and yields its content lazily, in a fixed order: a TextSource with every
 * table name from the metadata index, one DatabaseDescriptor per database element of the
 * referenced descriptor entry, then, for each table, a TableSource with its schema followed by one
 * RowData per row. The metadata and descriptor entries are loaded whole as XDocuments, while each
 * table entry is read forward with an XmlReader, so rows are produced as they are parsed. Because
 * this is an iterator, the archive must stay open until enumeration finishes.
 */
using Beltanix.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

#nullable enable

internal sealed partial class ArchiveDatabaseSource : EntrySource, IEnumerable<ContentItem>
{
    private static IEnumerable<ContentItem> EnumerateArchive(ZipArchive archive, string metadataPath)
    {
        XDocument doc;
        // GetEntry returns null for a missing entry, so a metadata path that is not in the archive
        // fails here with a NullReferenceException.
        using (XmlReader reader = XmlReader.Create(archive.GetEntry(metadataPath)!.Open(), readerSettings))
        {
            doc = XDocument.Load(reader);
        }
        var spDatabase = doc.Element("metadata")!;
        string databasePath = spDatabase.Element(XmlNames.em(64804846))!.Attribute(XmlNames.em(64801215))!.Value;
        var spTables = spDatabase.Element("tableIndex")!;
        // Table names and entry paths are collected first so that the names can be yielded before
        // any table is opened, and the paths reused later.
        var tables = new List<(string name, string path)>();
        foreach (XElement table in spTables.Elements("table"))
        {
            tables.Add((table.Attribute("name")!.Value, table.Attribute(XmlNames.em(64801215))!.Value));
        }
        yield return new TextSource(new StringSequence(tables.Select(a => a.name)));

        XDocument databaseDoc;
        using (XmlReader reader = XmlReader.Create(archive.GetEntry(databasePath)!.Open(), readerSettings))
        {
            databaseDoc = XDocument.Load(reader);
        }
        XElement databases = databaseDoc.Element(XmlNames.em(64801264))!;
        foreach (XElement database in databases.Elements(XmlNames.em(64804846)))
        {
            XAttribute? databaseKind = database.Attribute("databaseKind");
            // A missing databaseKind attribute gives the enum's default value; otherwise the text
            // is parsed as an invariant integer and cast, so "2" becomes (DatabaseKind)2.
            DatabaseKind kind = databaseKind == null ? default : (DatabaseKind)int.Parse(databaseKind.Value, CultureInfo.InvariantCulture);
            yield return new DatabaseDescriptor(
                kind,
                database.Attribute("name")!.Value,
                long.Parse(database.Attribute("value")!.Value, CultureInfo.InvariantCulture));
        }

        foreach (var (name, path) in tables)
        {
            ZipArchiveEntry entry = archive.GetEntry(path)!;
            using XmlReader xmlTDef = XmlReader.Create(entry.Open(), readerSettings);
            xmlTDef.MoveToContent();

            // Load table def
            if (xmlTDef.NodeType != XmlNodeType.Element || xmlTDef.Name != "table")
                throw new XmlException();
            DatabaseKind kind;
            // ReadAttributeValue returns false for an empty attribute value, so both a missing and
            // an empty databaseKind fall back to the default kind.
            if (!xmlTDef.MoveToAttribute("databaseKind") || !xmlTDef.ReadAttributeValue())
            {
                kind = default;
            }
            else
            {
                kind = (DatabaseKind)int.Parse(xmlTDef.Value, CultureInfo.InvariantCulture);
            }
            // The tableName attribute must be present and non-empty, although the schema below
            // takes its name from the metadata index.
            if (!xmlTDef.MoveToAttribute("tableName") || !xmlTDef.ReadAttributeValue())
                throw new XmlException();

            // The reader is moved back from the attribute to the table element so that
            // ReadStartElement can consume its start tag.
            xmlTDef.MoveToElement();
            xmlTDef.ReadStartElement();
            var columns = new List<ColumnDefinition>();

            // The empty flag is read before the start tag is consumed, because afterwards it
            // describes the next node; an empty columns element has no end tag to read.
            bool emptyColumns = xmlTDef.IsEmptyElement;
            xmlTDef.ReadStartElement("columns");
            while (xmlTDef.NodeType == XmlNodeType.Element)
            {
                if (xmlTDef.Name != "column") throw new XmlException();
                string? columnName = null;
                string? dbType = null;
                if (xmlTDef.MoveToFirstAttribute())
                {
                    do
                    {
                        if (xmlTDef.Name == "name") columnName = xmlTDef.Value;
                        else if (xmlTDef.Name == "type") dbType = xmlTDef.Value;
                    }
                    while (xmlTDef.MoveToNextAttribute());
                }
                if (columnName == null || dbType == null)
                    throw new XmlException();
                // Enum.Parse matches DbType member names such as "Int32", and an unknown name
                // throws ArgumentException.
                columns.Add(new ColumnDefinition(columnName, (DbType)Enum.Parse(typeof(DbType), dbType)));

                xmlTDef.MoveToElement();
                bool emptyColumnElement = xmlTDef.IsEmptyElement;
                // A non-empty column element must close immediately, because ReadEndElement throws
                // if child content comes first.
                xmlTDef.ReadStartElement();
                if (!emptyColumnElement)
                    xmlTDef.ReadEndElement();
            }
            if (!emptyColumns)
                xmlTDef.ReadEndElement();

            // The schema is yielded before its rows so that consumers know the column order of
            // each RowData.
            yield return new TableSource(new TableSchema(kind, name, columns));

            // Enumerate rows
            xmlTDef.MoveToContent();
            bool emptyData = xmlTDef.IsEmptyElement;
            // Both the row container and each row use the element name "data".
            xmlTDef.ReadStartElement("data");
            // One dictionary is reused for every row and cleared at the start of each.
            var values = new Dictionary<string, string?>();
            while (xmlTDef.NodeType == XmlNodeType.Element)
            {
                values.Clear();
                bool emptyRow = xmlTDef.IsEmptyElement;
                xmlTDef.ReadStartElement("data");
                while (xmlTDef.NodeType == XmlNodeType.Element)
                {
                    if (xmlTDef.Name != "value") throw new XmlException();
                    string? valueName = null;
                    string? val = null;
                    if (xmlTDef.MoveToFirstAttribute())
                    {
                        do
                        {
                            if (xmlTDef.Name == "name") valueName = xmlTDef.Value;
                            else if (xmlTDef.Name == "value") val = xmlTDef.Value;
                        }
                        while (xmlTDef.MoveToNextAttribute());
                    }
                    xmlTDef.MoveToElement();
                    bool emptyValueElement = xmlTDef.IsEmptyElement;
                    xmlTDef.ReadStartElement();
                    if (!emptyValueElement)
                        xmlTDef.ReadEndElement();

                    // If a name repeats, the last value wins; a value element without a name
                    // attribute gives a null key, which the dictionary rejects.
                    values[valueName!] = val;
                }
                if (!emptyRow)
                    xmlTDef.ReadEndElement();

                var rows = new List<object?>(columns.Count);
                for (int i = 0; i < columns.Count; i++)
                {
                    var item = columns[i];
                    // Values are ordered by schema column, not by document order. With columns
                    // [Id, Name] and a row holding only Name="x", Id gets ValueFromString with
                    // null, and names that are not in the schema are dropped.
                    values.TryGetValue(item.Name, out string? result);
                    rows.Add(ValueFactory.ValueFromString(item.DbType, result));
                }

                yield return new RowData(rows);
            }
            if (!emptyData)
                xmlTDef.ReadEndElement();
            // This closes the table element opened before the columns were read.
            xmlTDef.ReadEndElement();
        }
    }
}
