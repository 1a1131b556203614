/*
 * Writer bound to its owning ZipBackupWriter. It keeps an XML writer, the table currently being
 * written, and a list of (database kind, name, value) sequence entries that starts empty.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Codabix.Common;

internal sealed partial class XmlRecordWriter : IBackupWriter, IDisposable
{
	private readonly ZipBackupWriter owner;
	private readonly List<ValueTuple<DatabaseKind, string, long>> sequenceValues;
	private XmlWriter writer;
	private DatabaseDescriptor currentTable;

	public XmlRecordWriter(ZipBackupWriter owner)
	{
		this.owner = owner;
		sequenceValues = new List<ValueTuple<DatabaseKind, string, long>>();
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
