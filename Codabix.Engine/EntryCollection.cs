/*
 * Enumerates every database in a schema registry as a lazy stream of backup items, using
 * connections from the supplied getter. For each database it opens a transaction and checks the
 * schema version on the default database. It then yields a ScanSource for each non-history table,
 * followed by that table's rows, and reads each sequence's value. After that it pages through the
 * history tables, bounded by the largest id read from tables that provide one. Sequence values
 * from all databases are yielded last, and connections and readers stay open while the consumer
 * iterates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Codabix;
using Codabix.Common;
using Codabix.Configuration;
using Codabix.Engine.Backup;
using EnumExtensions = Codabix.Engine.Backup.EnumExtensions;

internal sealed partial class EntryCollection : IEnumerable<BackupItem>
{
	private const string SequenceQueryPrefix = "SELECT NEXT VALUE FOR ";
	private const string SequenceNamePrefix = "";
	private const string SequenceQuery = "SELECT COALESCE(MAX(\"seq\"), 0) FROM ";
	/// <summary>
	/// On MySQL this reads next_high for the named key, and COALESCE returns 0 when there is no
	/// such key row, so the query always returns one row.
	/// </summary>
	private const string AutoIncrementQuery = "SELECT COALESCE((SELECT next_high FROM btm_key WHERE key_name = @SequenceName), 0);";
	private const string SequenceNameParameter = "@SequenceName";
	/// <summary>
	/// Upper bound on the sequence column in history queries; the maximum read before paging is
	/// appended to it.
	/// </summary>
	private const string HighestIdCondition = " WHERE \"" + Database.TableSequenceFieldName + "\"<=";

	private readonly string path;
	private readonly CodabixProjectSettings settings;
	private readonly CodabixBackupScanOptions options;
	private readonly Func<string, CodabixProjectSettings, DatabaseKind, ValueTuple<System.Data.Common.DbConnection, DatabaseDialect>> connectionGetter;
	/// <summary>
	/// Its tables must be the very TableDescriptor objects held by the default registry.
	/// indexedTables is keyed by reference, because TableDescriptor does not override equality, so
	/// any other table makes the lookup throw.
	/// </summary>
	private readonly SchemaRegistry index;
	private readonly PathSource pathSource;
	private readonly IDictionary<TableDescriptor, DatabaseDescriptor> indexedTables;

	public EntryCollection(
		string path,
		CodabixProjectSettings settings,
		CodabixBackupScanOptions options,
		Func<string, CodabixProjectSettings, DatabaseKind, ValueTuple<System.Data.Common.DbConnection, DatabaseDialect>> connectionGetter,
		SchemaRegistry index)
	{
		this.path = path;
		this.settings = settings;
		this.options = options;
		this.connectionGetter = connectionGetter;
		this.index = index;
		var descriptors = new List<DatabaseDescriptor>();
		indexedTables = new Dictionary<TableDescriptor, DatabaseDescriptor>();
		// The map is built from SchemaRegistry.GetDefault(), not from the index argument. Each
		// table gets one descriptor, with the name and data type copied for each column, and a
		// table seen twice just overwrites its entry.
		foreach (var indexedDatabase in SchemaRegistry.GetDefault().GetDatabases())
			foreach (var indexedTable in indexedDatabase.Value.GetTables())
			{
				var indexedFields = new List<ColumnDefinition>();
				foreach (var indexedField in indexedTable.GetColumns())
					indexedFields.Add(new ColumnDefinition(indexedField.GetName(), indexedField.GetDataType()));
				var indexedTable2 = new DatabaseDescriptor(indexedDatabase.Key, indexedTable.GetName(), indexedFields);
				descriptors.Add(indexedTable2);
				indexedTables[indexedTable] = indexedTable2;
			}
		pathSource = new PathSource(descriptors.Select(item => item.GetName()));
	}

	public IEnumerator<BackupItem> GetEnumerator()
	{
		// Shared by all databases. Each non-empty MAX from a table that provides the max id
		// replaces this value; it is not compared. For example, maxima of 40 and then 30 leave 30.
		// The value it holds when the history tables are read limits which node ids are included,
		// and it stays 0 if no such table has rows.
		long maxId = 0;
		var sequences = new List<DatabaseTarget>();

		foreach (var kvp in index.GetDatabases())
		{
			// If there is no connection for this kind, the default database's connection is used
			// instead, but the dialect from the first call is kept.
			var (connection, dialect) = connectionGetter(path, settings, kvp.Key);
			if (connection == null)
				connection = connectionGetter(path, settings, DatabaseKind.Default).Item1;
			using (connection)
			{
				System.Data.Common.DbTransaction transaction;
				// Under snapshot isolation, every table and sequence read on MSSQL sees one point
				// in time. Other databases use the provider's default isolation level.
				if (!connection.IsMSSQL())
					transaction = connection.BeginTransaction();
				else
					transaction = connection.BeginTransaction(System.Data.IsolationLevel.Snapshot);

				using (transaction)
				{
					if (kvp.Key == DatabaseKind.Default)
					{
						using (var command = connection.CreateCommand())
						{
							command.Transaction = transaction;
							command.CommandText = string.Concat(
								"SELECT StoredValueAsInteger FROM ",
								Database.EngineComputerDatabasePrefix,
								Database.ManagedVariablesTableName,
								" WHERE ",
								Database.QuoteIdentifier(Database.ManagedVariableListItemIdFieldName),
								" = 'Codabix.Ext.Platform.Variables.Basic.DatabaseVersion'");
							// The stored version must equal the registry's version. A lower one
							// throws the upgrade-required exception, a higher one throws
							// InvalidOperationException, and either stops the enumeration before
							// any item of this database is yielded.
							long value = (long)command.ExecuteScalar();
							if (value < index.GetVersion())
								throw Database.CreateEngineDatabaseUpgradeRequiredException(value);
							if (value > index.GetVersion())
								throw new InvalidOperationException("Database version of production is newer");
						}

						// Yielded only for the default database, once, ahead of its tables.
						yield return new StoreHandle(pathSource);
					}

					foreach (var table in kvp.Value.GetTables())
					{
						// A table with a scan option contributes rows only when IsSet finds that
						// option in options. Its ScanSource is still yielded, so the table appears
						// with its rows left out. History tables are skipped here and handled
						// after the transaction.
						bool skipData = table.GetScanOptions() != default && !EnumExtensions.IsSet(options, table.GetScanOptions());
						if (table.IsHistory())
							continue;

						yield return new ScanSource(indexedTables[table]);

						if (table.GetColumns().Count > 0 && !skipData)
						{
							using (var command = connection.CreateCommand())
							{
								command.Transaction = transaction;
								// An empty table returns DBNull here and leaves maxId unchanged.
								if (table.ProvidesMaxId())
								{
									command.CommandText = string.Concat(
										"SELECT MAX(",
										Database.QuoteIdentifier(Database.TableSequenceFieldName),
										") FROM ",
										Database.QuoteIdentifier(table.GetName()),
										";");
									var maxIdResult = command.ExecuteScalar();
									if (maxIdResult is not DBNull)
										maxId = Convert.ToInt64(maxIdResult);
								}
								// Columns are selected in descriptor order, so reader ordinal i
								// matches column i. There is no WHERE or ORDER BY, so every row is
								// read in whatever order the server returns.
								StringBuilder commandTextBuilder = new("SELECT ");
								for (int selectFieldIndex = 0; selectFieldIndex < table.GetColumns().Count; ++selectFieldIndex)
								{
									if (selectFieldIndex > 0)
										commandTextBuilder.Append(',');
									commandTextBuilder.Append(Database.QuoteIdentifier(table.GetColumns()[selectFieldIndex].GetName()));
								}
								commandTextBuilder.Append($" FROM {Database.QuoteIdentifier(table.GetName())};");
								command.CommandText = commandTextBuilder.ToString();
								using (var rowReader = command.ExecuteReader())
								{
									while (rowReader.Read())
									{
										var row = new List<object>();
										for (int fieldIndex = 0; fieldIndex < table.GetColumns().Count; ++fieldIndex)
											row.Add(GetDataReaderValue(rowReader, table.GetColumns()[fieldIndex], fieldIndex));
										// Each row is yielded while the reader is still open, and
										// the next row is read only on demand. Disposing the
										// enumerator early closes the reader, command, transaction
										// and connection.
										yield return new ValueRow(row);
									}
								}
							}
						}
					}

					foreach (var sequence in kvp.Value.GetSequences())
					{
						using (var command = connection.CreateCommand())
						{
							command.Transaction = transaction;
							long sequenceValue;
							if (dialect == DatabaseDialect.MSSQL)
							{
								// NEXT VALUE FOR returns the next value and advances the sequence.
								// If no row comes back, the value is 0.
								command.CommandText = string.Concat(SequenceQueryPrefix, Database.QuoteIdentifier(string.Concat(SequenceNamePrefix, sequence.GetName())), ";");
								using (var sequenceReader = command.ExecuteReader())
								{
									if (sequenceReader.Read())
										sequenceValue = sequenceReader.GetInt64(0);
									else
										sequenceValue = 0;
								}
							}
							else if (dialect == DatabaseDialect.SQLite)
							{
								// The query text comes from GetSQLiteSequenceQuery, with the name
								// bound to @SequenceName. A missing row throws, and the parameters
								// are cleared after the read.
								command.CommandText = GetSQLiteSequenceQuery(command, sequence.GetName());
								command.AddParameterExt(SequenceNameParameter, (object)sequence.GetName());
								using (var sequenceReader = command.ExecuteReader())
								{
									if (!sequenceReader.Read())
										throw new InvalidOperationException();
									sequenceValue = sequenceReader.GetInt64(0);
									command.Parameters.Clear();
								}
							}
							else if (dialect == DatabaseDialect.MySQL)
							{
								command.CommandText = AutoIncrementQuery;
								command.AddParameterExt(SequenceNameParameter, (object)sequence.GetName());
								using (var sequenceReader = command.ExecuteReader())
								{
									if (!sequenceReader.Read())
										throw new InvalidOperationException();
									sequenceValue = sequenceReader.GetInt64(0);
								}
							}
							else
								throw new NotSupportedException();

							// Sequence values are collected here rather than yielded, so all of
							// them come after every table of every database.
							sequences.Add(new DatabaseTarget(kvp.Key, sequence.GetName(), sequenceValue));
						}
					}
				}

				// This loop runs after the transaction is disposed, on the same open connection,
				// and its commands carry no transaction. A history table without an id column
				// throws.
				foreach (var table in kvp.Value.GetTables())
				{
					if (!table.IsHistory())
						continue;
					if (!table.HasIdColumn())
						throw new InvalidOperationException();

					yield return new ScanSource(indexedTables[table]);

					if (table.GetScanOptions() != default && !EnumExtensions.IsSet(options, table.GetScanOptions()))
						continue;

					List<long?> historyTableNames = new();
					using (var command = connection.CreateCommand())
					{
						// A null entry stands for the single regular history table. Otherwise
						// there is one entry per per-node table whose node id is at most maxId.
						if (Database.ExistsRegularNodeHistoryValueTable(command))
							historyTableNames.Add(null);
						else
							historyTableNames.AddRange(from value in Database.EnumeratePerNodeHistoryValueTables(command, historyNodeId => historyNodeId <= maxId) select value as long?);
					}
					foreach (var filterFieldValue in historyTableNames)
					{
						string tableName2 = table.GetName();
						if (filterFieldValue != null)
							tableName2 = string.Concat(Database.NodeHistoryValuesTableName, NumberExtensions.ToInvariantString(filterFieldValue.Value));
						// Taking MAX(seq) before paging fixes the upper bound, so rows added
						// during the read with higher sequence numbers are not included. An empty
						// table gives 0, which makes the bound seq <= 0.
						long nextTableSequence = 0;
						{
							using var command2 = connection.CreateCommand();
							command2.CommandText = string.Concat(
								"SELECT MAX(",
								Database.QuoteIdentifier(Database.TableSequenceFieldName),
								") FROM ",
								Database.QuoteIdentifier(tableName2),
								";");
							var recordCountResult = command2.ExecuteScalar();
							if (recordCountResult is not DBNull)
								nextTableSequence = Convert.ToInt64(recordCountResult, CultureInfo.InvariantCulture);
						}
						// Keyset paging: each batch takes up to 1000 rows, ordered by seq, whose
						// seq is greater than the last one read.
						long? lastPrimaryKeyValue = null;
						bool continueReading = true;
						while (continueReading)
						{
							const int batchSize = 1000;
							using (var command = connection.CreateCommand())
							{
								StringBuilder commandTextBuilder = new("SELECT ");
								for (int selectFieldIndex = 0; selectFieldIndex < table.GetColumns().Count; ++selectFieldIndex)
								{
									if (selectFieldIndex > 0)
										commandTextBuilder.Append(',');
									// In per-node tables the node id column is replaced by the
									// literal id, quoted as a string on MySQL. Every row therefore
									// still carries the id at the same ordinal.
									if (filterFieldValue != null && table.GetColumns()[selectFieldIndex].GetName() == HistoryNodeIdFieldName)
									{
										string maxRowIdValue = NumberExtensions.ToInvariantString(filterFieldValue.Value);
										if (dialect == DatabaseDialect.MySQL)
											commandTextBuilder.Append(string.Concat("'", maxRowIdValue, "'"));
										else
											commandTextBuilder.Append(maxRowIdValue);
									}
									else
										commandTextBuilder.Append(Database.QuoteIdentifier(table.GetColumns()[selectFieldIndex].GetName()));
								}
								commandTextBuilder.Append($" FROM {Database.QuoteIdentifier(tableName2)}{HighestIdCondition}{NumberExtensions.ToInvariantString(nextTableSequence)}");
								// Only the regular table is filtered by node id <= maxId; per-node
								// tables were already chosen by id.
								if (filterFieldValue == null)
									commandTextBuilder.Append($" AND {Database.QuoteIdentifier(HistoryNodeIdFieldName)}<={NumberExtensions.ToInvariantString(maxId)}");
								if (lastPrimaryKeyValue != null)
									commandTextBuilder.Append($" AND {Database.QuoteIdentifier(Database.TableSequenceFieldName)}>{NumberExtensions.ToInvariantString(lastPrimaryKeyValue.Value)}");
								commandTextBuilder.Append($" ORDER BY {Database.QuoteIdentifier(Database.TableSequenceFieldName)}");
								if (connection.IsMSSQL())
									commandTextBuilder.Append($" OFFSET 0 ROWS FETCH FIRST {NumberExtensions.ToInvariantString(batchSize)} ROWS ONLY");
								else
									commandTextBuilder.Append($" LIMIT {NumberExtensions.ToInvariantString(batchSize)}");
								commandTextBuilder.Append(';');
								command.CommandText = commandTextBuilder.ToString();
								using (var rowReader = command.ExecuteReader())
								{
									for (int batchRowCounter = 0; batchRowCounter < batchSize; ++batchRowCounter)
									{
										// A short batch ends the paging. For example, 2500 rows
										// are read as 1000, 1000 and 500. With exactly 2000 rows,
										// a third query returns nothing and ends the loop.
										if (!rowReader.Read())
										{
											continueReading = false;
											break;
										}

										// GetOrdinal needs the sequence column to be among the
										// selected columns; its value becomes the lower bound for
										// the next batch.
										lastPrimaryKeyValue = rowReader.GetInt64(rowReader.GetOrdinal(Database.TableSequenceFieldName));

										var row = new List<object>();
										for (int fieldIndex = 0; fieldIndex < table.GetColumns().Count; ++fieldIndex)
											row.Add(GetDataReaderValue(rowReader, table.GetColumns()[fieldIndex], fieldIndex));
										yield return new ValueRow(row);
									}
								}
							}
						}
					}
				}
			}
		}

		// Ordered by database, then by each database's sequence order.
		foreach (var sequence in sequences)
			yield return sequence;
	}
}
