#pragma warning disable CA1822 // Allow instance methods

using System;
using System.IO;
using Codabix.Common;
using Codabix.Configuration;
using Codabix.Engine.Backup;

internal sealed partial class BackupDirectoryWriter : IBackupSink, IDisposable
{
	private readonly CodabixBackupScanOptions options;
	private readonly string path;
	private readonly CodabixProjectSettings settings;
	private readonly Func<string, CodabixProjectSettings, DatabaseKind, ValueTuple<System.Data.Common.DbConnection, DatabaseDialect>> connectionGetter;
	private readonly Action triggerTableScanBegin;
	private readonly Action triggerTableScan;
	private readonly Action beginOperation;
	private readonly DirectoryInfo pathInfo;

	private QueryExecutor tableWriter;
	private BackupSource internalIndexWriter;
	private CodabixBackupDataIndex index;
	private bool fileExists;

	public BackupDirectoryWriter(CodabixBackupScanOptions options, string path, CodabixProjectSettings settings, Func<string, CodabixProjectSettings, DatabaseKind, ValueTuple<System.Data.Common.DbConnection, DatabaseDialect>> connectionGetter, Action triggerTableScanBegin, Action triggerTableScan, Action beginOperation)
	{
		this.options = options;
		this.path = path;
		this.settings = settings;
		this.connectionGetter = connectionGetter;
		this.triggerTableScanBegin = triggerTableScanBegin;
		this.triggerTableScan = triggerTableScan;
		this.beginOperation = beginOperation;
		// The DirectoryInfo is built once from the path, and the directory does not have to exist
		// for this to succeed.
		pathInfo = new DirectoryInfo(path);
	}

	public void Dispose()
	{
		// Follows the standard dispose pattern: the cleanup work is done by the Dispose(bool)
		// overload.
		Dispose(true);
		GC.SuppressFinalize(this);
	}
}
