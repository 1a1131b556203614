/*
 * Scanner over one stream. Each Scan call wraps that same stream, the optional file filter and the
 * scan options in a new BackupArchiveReader.
 */
using System;
using System.Collections.Generic;
using System.IO;

internal sealed class StreamFilter : IBackupScanner
{
	private readonly Stream stream;
	private readonly Func<FileInfo, IReadOnlyList<string>, bool>? fileFilter;

	public StreamFilter(Stream stream, Func<FileInfo, IReadOnlyList<string>, bool>? fileFilter = null)
	{
		this.stream = stream;
		this.fileFilter = fileFilter;
	}

	public BackupSourceBase Scan(Codabix.Engine.Backup.CodabixBackupScanOptions scanOptions)
		=> new BackupArchiveReader(scanOptions, stream, fileFilter);
}
