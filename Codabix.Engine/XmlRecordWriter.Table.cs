using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using Codabix.Common;

/// <summary>
/// Writes the database part of a backup archive: one entry per table (its columns and rows), then the sequence values
/// and the manifest that lists the tables (see <see cref="BackupArchiveReader"/> for the layout).
/// </summary>
internal sealed partial class XmlRecordWriter
{
	public void Write(PathSource pathSource)
	{
		// The manifest lists the tables in the order in which their entries are written (see Flush).
	}

	public void Write(DatabaseDescriptor descriptor)
	{
		EndTable();

		currentTable = descriptor;
		string entryName = owner.RegisterTableEntry(descriptor.GetName());
		writer = XmlWriter.Create(owner.CreateEntryStream(entryName), ZipBackupWriter.GetXmlWriterSettings());
		writer.WriteStartDocument();
		writer.WriteStartElement(StringLookup.kz(-374816370));
		writer.WriteAttributeString(StringLookup.kz(-374816351), ((int)descriptor.GetDatabaseKind()).ToString(CultureInfo.InvariantCulture));
		writer.WriteAttributeString(StringLookup.kz(-374816192), descriptor.GetName());

		writer.WriteStartElement(StringLookup.kz(-374816176));
		foreach (ColumnDefinition column in descriptor.GetColumns())
		{
			writer.WriteStartElement(StringLookup.kz(-374816158));
			writer.WriteAttributeString(StringLookup.kz(-374816358), column.GetName());
			writer.WriteAttributeString(StringLookup.kz(-374816129), column.GetDataType().ToString());
			writer.WriteEndElement();
		}
		writer.WriteEndElement();

		writer.WriteStartElement(StringLookup.kz(-374816246));
	}

	public void Write(IReadOnlyList<object> values)
	{
		if (writer == null || currentTable == null)
			throw new InvalidOperationException("A table row was written outside of a table.");

		var columns = currentTable.GetColumns();
		writer.WriteStartElement(StringLookup.kz(-374816252));
		for (int i = 0; i < columns.Count; i++)
		{
			writer.WriteStartElement(StringLookup.kz(-374812283));
			writer.WriteAttributeString(StringLookup.kz(-374816358), columns[i].GetName());
			string? text = ValueConverter.ToText(columns[i].GetDataType(), values[i]);
			if (text != null)
				writer.WriteAttributeString(StringLookup.kz(-374816332), text);
			writer.WriteEndElement();
		}
		writer.WriteEndElement();
	}

	public void EndTable()
	{
		if (writer == null)
			return;

		writer.WriteEndElement(); // rows
		writer.WriteEndElement(); // table
		writer.WriteEndDocument();
		writer.Dispose();
		writer = null!;
		currentTable = null!;
	}

	public void Write(DatabaseKind databaseKind, string name, long id)
	{
		sequenceValues.Add((databaseKind, name, id));
	}

	public void Flush()
	{
		EndTable();

		string sequencesEntryName = owner.GetSequencesEntryName();
		using (var sequencesWriter = XmlWriter.Create(owner.CreateEntryStream(sequencesEntryName), ZipBackupWriter.GetXmlWriterSettings()))
		{
			sequencesWriter.WriteStartDocument();
			sequencesWriter.WriteStartElement(StringLookup.kz(-374816367));
			foreach (var (databaseKind, name, value) in sequenceValues)
			{
				sequencesWriter.WriteStartElement(StringLookup.kz(-374808667));
				sequencesWriter.WriteAttributeString(StringLookup.kz(-374816351), ((int)databaseKind).ToString(CultureInfo.InvariantCulture));
				sequencesWriter.WriteAttributeString(StringLookup.kz(-374816358), name);
				sequencesWriter.WriteAttributeString(StringLookup.kz(-374816332), value.ToString(CultureInfo.InvariantCulture));
				sequencesWriter.WriteEndElement();
			}
			sequencesWriter.WriteEndElement();
			sequencesWriter.WriteEndDocument();
		}

		string manifestEntryName = owner.RegisterDatabaseManifest();
		using (var manifestWriter = XmlWriter.Create(owner.CreateEntryStream(manifestEntryName), ZipBackupWriter.GetXmlWriterSettings()))
		{
			manifestWriter.WriteStartDocument();
			manifestWriter.WriteStartElement(StringLookup.kz(-374816290));

			manifestWriter.WriteStartElement(StringLookup.kz(-374808667));
			manifestWriter.WriteAttributeString(StringLookup.kz(-374816286), sequencesEntryName);
			manifestWriter.WriteEndElement();

			manifestWriter.WriteStartElement(StringLookup.kz(-374816259));
			var tables = owner.GetRegisteredTables();
			for (int i = 0; i < tables.Count; i++)
			{
				manifestWriter.WriteStartElement(StringLookup.kz(-374816370));
				manifestWriter.WriteAttributeString(StringLookup.kz(-374816358), tables[i]);
				manifestWriter.WriteAttributeString(StringLookup.kz(-374816286), owner.GetTableEntryName(i));
				manifestWriter.WriteEndElement();
			}
			manifestWriter.WriteEndElement();

			manifestWriter.WriteEndElement();
			manifestWriter.WriteEndDocument();
		}
	}

	private void Dispose(bool disposing)
	{
		if (disposing)
		{
			writer?.Dispose();
			writer = null!;
		}
	}
}
