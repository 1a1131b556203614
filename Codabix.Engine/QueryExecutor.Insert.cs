using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Text;
using Codabix.BackupAndRestore;
using Codabix.Common;

/// <summary>
/// Fills the new project databases of a restore with the backed up tables: the main database through <c>connection</c>,
/// the history database through <c>restoreConnection</c>. Each table is written in a transaction of its own, with rows
/// inserted in batches.
/// </summary>
internal sealed partial class QueryExecutor
{
	private const int MaxRowsPerBatch = 100;
	private const int MaxParametersPerBatch = 900;

	private DbConnection? tableConnection;
	private List<int>? insertColumns;
	private int rowsPerBatch;
	private bool identityInsert;

	public void Write(PathSource pathSource)
	{
		foreach (var (dbConnection, dbKind) in new[] { (connection, DatabaseKind.Main), (restoreConnection, DatabaseKind.History) })
		{
			using var command = dbConnection.CreateCommand();
			if (queries == DatabaseDialect.MSSQL)
			{
				// The sequences of an existing database are made anew by the schema script.
				foreach (var database in SchemaRegistry.GetDefault().GetDatabases())
				{
					if (database.Key != dbKind)
						continue;
					foreach (var sequence in database.Value.GetSequences())
					{
						command.CommandText = $"IF OBJECT_ID(N'{sequence.GetName().Replace("'", "''")}', N'SO') IS NOT NULL DROP SEQUENCE {Database.QuoteIdentifier(sequence.GetName())};";
						command.ExecuteNonQuery();
					}
				}
			}
			CodabixBackup.CreateDatabaseSchema(command, queries, dbKind);

			// The rows are restored table by table, so references between tables cannot be checked while inserting.
			if (queries == DatabaseDialect.MySQL)
			{
				command.CommandText = "SET FOREIGN_KEY_CHECKS = 0;";
				command.ExecuteNonQuery();
			}
		}

		info.OnDatabaseCreated();
	}

	public void Write(DatabaseDescriptor descriptor)
	{
		EndTable();

		reader = descriptor;
		tableConnection = descriptor.GetDatabaseKind() == DatabaseKind.History ? restoreConnection : connection;
		restoreTransaction = tableConnection.BeginTransaction();

		var columns = descriptor.GetColumns();
		insertColumns = new List<int>(columns.Count);
		for (int i = 0; i < columns.Count; i++)
		{
			// History rows get new ids (the ids of the per-node history tables of a source project overlap).
			if (descriptor.GetDatabaseKind() == DatabaseKind.History && columns[i].GetName() == Database.TableSequenceFieldName)
				continue;
			insertColumns.Add(i);
		}
		rowsPerBatch = Math.Max(1, Math.Min(MaxRowsPerBatch, MaxParametersPerBatch / Math.Max(1, insertColumns.Count)));
		insertBufferKeys = new List<IReadOnlyList<object>>(rowsPerBatch);

		string quotedTableName = Database.QuoteIdentifier(descriptor.GetName());
		using (var command = CreateTableCommand())
		{
			// Rows that the schema script may have added are replaced by the backed up ones.
			command.CommandText = $"DELETE FROM {quotedTableName};";
			command.ExecuteNonQuery();

			if (queries == DatabaseDialect.MSSQL)
			{
				command.CommandText = $"ALTER TABLE {quotedTableName} NOCHECK CONSTRAINT ALL;";
				command.ExecuteNonQuery();

				if (insertColumns.Count == columns.Count)
				{
					command.CommandText = "SELECT OBJECTPROPERTY(OBJECT_ID(@TableName), 'TableHasIdentity');";
					command.AddParameterExt("@TableName", descriptor.GetName());
					identityInsert = Convert.ToInt32(command.ExecuteScalar() ?? 0, CultureInfo.InvariantCulture) == 1;
					command.Parameters.Clear();
					if (identityInsert)
					{
						command.CommandText = $"SET IDENTITY_INSERT {quotedTableName} ON;";
						command.ExecuteNonQuery();
					}
				}
			}
		}
	}

	public void Write(IReadOnlyList<object> values)
	{
		if (reader == null || insertBufferKeys == null)
			throw new InvalidOperationException("A table row was written outside of a table.");

		insertBufferKeys.Add(values);
		if (insertBufferKeys.Count >= rowsPerBatch)
			InsertBufferedRows();
	}

	public void EndTable()
	{
		if (reader == null)
			return;

		InsertBufferedRows();

		string quotedTableName = Database.QuoteIdentifier(reader.GetName());
		using (var command = CreateTableCommand())
		{
			if (identityInsert)
			{
				command.CommandText = $"SET IDENTITY_INSERT {quotedTableName} OFF;";
				command.ExecuteNonQuery();
			}
			if (queries == DatabaseDialect.MSSQL)
			{
				command.CommandText = $"ALTER TABLE {quotedTableName} CHECK CONSTRAINT ALL;";
				command.ExecuteNonQuery();
			}
		}

		restoreTransaction!.Commit();
		restoreTransaction.Dispose();
		restoreTransaction = null;

		selectCommand?.Dispose();
		selectCommand = null;
		selectQuery = null;
		selectCommandKey = null;
		insertBuffer = null;
		insertBufferKeys = null;
		insertColumns = null;
		identityInsert = false;
		tableConnection = null;
		reader = null;
	}

	/// <summary>
	/// Sets the sequence <paramref name="name"/> of the database <paramref name="databaseKind"/> to the backed up value
	/// <paramref name="id"/> (the value last handed out), the way <c>DbCommandExtensions.GetNextSequenceValue</c> keeps it.
	/// </summary>
	public void Write(DatabaseKind databaseKind, string name, long id)
	{
		EndTable();
		if (id <= 0)
			return;

		var dbConnection = databaseKind == DatabaseKind.History ? restoreConnection : connection;
		using var command = dbConnection.CreateCommand();
		switch (queries)
		{
			case DatabaseDialect.MySQL:
				command.CommandText = "INSERT INTO btm_key (key_name, next_high) VALUES (@SequenceName, @SequenceValue) ON DUPLICATE KEY UPDATE next_high = @SequenceValue;";
				command.AddParameterExt("@SequenceName", name);
				command.AddParameterExt("@SequenceValue", id);
				break;
			case DatabaseDialect.MSSQL:
				command.CommandText = $"ALTER SEQUENCE {Database.QuoteIdentifier(name)} RESTART WITH {(id + 1).ToString(CultureInfo.InvariantCulture)};";
				break;
			default:
				string quotedSequenceTable = Database.QuoteIdentifier("seq_" + name);
				command.CommandText = $"CREATE TABLE IF NOT EXISTS {quotedSequenceTable} (seq INTEGER PRIMARY KEY);\nINSERT INTO {quotedSequenceTable} (seq) VALUES (@SequenceValue);";
				command.AddParameterExt("@SequenceValue", id);
				break;
		}
		command.ExecuteNonQuery();
	}

	public void Flush()
	{
		EndTable();
	}

	private DbCommand CreateTableCommand()
	{
		var command = tableConnection!.CreateCommand();
		command.Transaction = restoreTransaction;
		return command;
	}

	private void InsertBufferedRows()
	{
		if (insertBufferKeys == null || insertBufferKeys.Count == 0)
			return;

		int rowCount = insertBufferKeys.Count;
		DbCommand command;
		if (selectCommandKey == rowCount && selectCommand != null)
		{
			command = selectCommand;
		}
		else
		{
			command = CreateInsertCommand(rowCount);
			if (rowCount == rowsPerBatch)
			{
				// Full batches reuse their command.
				selectCommand?.Dispose();
				selectCommand = command;
				selectCommandKey = rowCount;
				insertBuffer = new List<DbParameter>(command.Parameters.Count);
				foreach (DbParameter parameter in command.Parameters)
					insertBuffer.Add(parameter);
			}
		}

		try
		{
			int parameterIndex = 0;
			foreach (var row in insertBufferKeys)
			{
				foreach (int columnIndex in insertColumns!)
				{
					object? value = row[columnIndex];
					command.Parameters[parameterIndex++].Value = value ?? DBNull.Value;
				}
			}
			command.ExecuteNonQuery();
		}
		finally
		{
			if (command != selectCommand)
				command.Dispose();
		}

		insertBufferKeys.Clear();
	}

	private DbCommand CreateInsertCommand(int rowCount)
	{
		var columns = reader!.GetColumns();
		var command = CreateTableCommand();

		var text = new StringBuilder();
		text.Append("INSERT INTO ").Append(Database.QuoteIdentifier(reader.GetName())).Append(" (");
		for (int i = 0; i < insertColumns!.Count; i++)
		{
			if (i > 0)
				text.Append(", ");
			text.Append(Database.QuoteIdentifier(columns[insertColumns[i]].GetName()));
		}
		text.Append(") VALUES ");

		int parameterIndex = 0;
		for (int row = 0; row < rowCount; row++)
		{
			if (row > 0)
				text.Append(", ");
			text.Append('(');
			for (int i = 0; i < insertColumns.Count; i++)
			{
				if (i > 0)
					text.Append(", ");
				string parameterName = "@p" + parameterIndex.ToString(CultureInfo.InvariantCulture);
				text.Append(parameterName);

				var parameter = command.CreateParameter();
				parameter.ParameterName = parameterName;
				parameter.DbType = columns[insertColumns[i]].GetDataType();
				command.Parameters.Add(parameter);
				parameterIndex++;
			}
			text.Append(')');
		}
		text.Append(';');

		selectQuery = text.ToString();
		command.CommandText = selectQuery;
		return command;
	}

	private void Dispose(bool disposing)
	{
		if (!disposing)
			return;

		selectCommand?.Dispose();
		selectCommand = null;
		restoreTransaction?.Dispose();
		restoreTransaction = null;
		try
		{
			connection.Dispose();
		}
		finally
		{
			restoreConnection.Dispose();
		}
	}
}
