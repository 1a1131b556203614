/*
 * Zip backup sink that obtains its output stream from a getter and holds the archive, index, time
 * zone, engine version and manifest hash. The constructor creates one XmlRecordWriter and one
 * ExclusionFilter, each given this writer, and an empty id list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;
using Codabix.Engine.Backup;

internal sealed partial class ZipBackupWriter : IBackupSink, IDisposable
{
	private readonly Func<Stream> streamGetter;
	private CodabixBackupDataIndex index;
	private string timeZone;
	private string engineVersion;
	private string manifestHash;
	private Stream stream;
	private ZipArchive archive;
	private readonly IList<string> idRegistry;
	private readonly XmlRecordWriter internalIndexWriter;
	private readonly ExclusionFilter tableWriter;

	/// <summary>
	/// Shared by all instances: output is indented, and closing an XmlWriter also closes the stream
	/// beneath it.
	/// </summary>
	private static readonly XmlWriterSettings xmlWriterSettings = new() { Indent = true, CloseOutput = true };

	public ZipBackupWriter(Func<Stream> streamGetter)
	{
		this.streamGetter = streamGetter;
		idRegistry = new List<string>();
		internalIndexWriter = new XmlRecordWriter(this);
		tableWriter = new ExclusionFilter(this);
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
