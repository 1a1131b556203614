/*
 * Holds a directory writer, a SQL dialect and two connections for backup writing. The select
 * command, its key, the restore transaction, the descriptor and the insert buffers stay null until
 * assigned. Dispose runs Dispose(true), then suppresses finalization so cleanup does not run
 * again.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

internal sealed partial class QueryExecutor
	: IBackupWriter, IDisposable
{
	private readonly BackupDirectoryWriter info;
	private readonly DatabaseDialect queries;
	private readonly DbConnection connection;
	private readonly DbConnection restoreConnection;
	private string? selectQuery;
	private DbCommand? selectCommand;
	private DbTransaction? restoreTransaction;
	private DatabaseDescriptor? reader;
	private int? selectCommandKey;
	private List<DbParameter>? insertBuffer;
	private List<IReadOnlyList<object>>? insertBufferKeys;

	public QueryExecutor(BackupDirectoryWriter info, DatabaseDialect queries, DbConnection connection, DbConnection restoreConnection)
	{
		this.info = info;
		this.queries = queries;
		this.connection = connection;
		this.restoreConnection = restoreConnection;
	}

	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
	}
}
