/*
 * Sink factory that keeps a path, project settings, a connection getter and three optional
 * callbacks. Each CreateSink call builds a new BackupDirectoryWriter from these and the given scan
 * options.
 */
using System;
using Codabix.Common;
using Codabix.Configuration;

internal sealed class DatabaseSource : IBackupSinkFactory
{
	private readonly string path;
	private readonly CodabixProjectSettings settings;
	private readonly Func<string, CodabixProjectSettings, DatabaseKind, ValueTuple<System.Data.Common.DbConnection, DatabaseDialect>> connectionGetter;
	private readonly Action? triggerTableScanBegin;
	private readonly Action? triggerTableScan;
	private readonly Action? beginOperation;

	public DatabaseSource(string path, CodabixProjectSettings settings, Func<string, CodabixProjectSettings, DatabaseKind, ValueTuple<System.Data.Common.DbConnection, DatabaseDialect>> connectionGetter, Action? triggerTableScanBegin = null, Action? triggerTableScan = null, Action? beginOperation = null)
	{
		this.path = path;
		this.settings = settings;
		this.connectionGetter = connectionGetter;
		this.triggerTableScanBegin = triggerTableScanBegin;
		this.triggerTableScan = triggerTableScan;
		this.beginOperation = beginOperation;
	}

	/// <summary>
	/// Callbacks left out of the constructor are null. The ! only silences the nullable warning, so
	/// the writer receives null for any callback that was not supplied.
	/// </summary>
	public IBackupSink CreateSink(Codabix.Engine.Backup.CodabixBackupScanOptions scanOptions)
		=> new BackupDirectoryWriter(scanOptions, path, settings, connectionGetter, triggerTableScanBegin!, triggerTableScan!, beginOperation!);
}
