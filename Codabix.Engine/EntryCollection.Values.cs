using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Globalization;
using Codabix.Common;

internal sealed partial class EntryCollection
{
	/// <summary>
	/// The node id column of the history table; a per-node history table has none, its rows get the node id of the table name.
	/// </summary>
	private static readonly string HistoryNodeIdFieldName = StringLookup.kz(-374813496);

	/// <summary>
	/// Gets the query of the current value of an SQLite sequence (the table <c>seq_&lt;name&gt;</c> that
	/// <c>DbCommandExtensions.GetNextSequenceValue</c> makes on first use; 0 while it does not exist).
	/// The query takes the sequence name as parameter <see cref="SequenceNameParameter"/>.
	/// </summary>
	private static string GetSQLiteSequenceQuery(DbCommand command, string sequenceName)
	{
		string tableName = "seq_" + sequenceName;
		command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name = @SequenceTable;";
		command.AddParameterExt("@SequenceTable", tableName);
		bool exists = Convert.ToInt64(command.ExecuteScalar(), CultureInfo.InvariantCulture) > 0;
		command.Parameters.Clear();

		return exists
			? string.Concat(SequenceQuery, Database.QuoteIdentifier(tableName), " WHERE ", SequenceNameParameter, " IS NOT NULL;")
			: string.Concat("SELECT 0 WHERE ", SequenceNameParameter, " IS NOT NULL;");
	}

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	/// <summary>
	/// Reads the value of the column <paramref name="column"/> at <paramref name="ordinal"/> of the current row as the
	/// type the backup keeps for the column (null for a database NULL).
	/// </summary>
	private static object GetDataReaderValue(DbDataReader reader, ParameterDefinition column, int ordinal)
	{
		if (reader.IsDBNull(ordinal))
			return null!;

		object value = reader.GetValue(ordinal);
		return column.GetDataType() switch
		{
			DbType.Int64 => Convert.ToInt64(value, CultureInfo.InvariantCulture),
			DbType.Int32 => Convert.ToInt32(value, CultureInfo.InvariantCulture),
			DbType.Double => Convert.ToDouble(value, CultureInfo.InvariantCulture),
			DbType.Boolean => Convert.ToBoolean(value, CultureInfo.InvariantCulture),
			DbType.DateTime => value is DateTime dateTime ? dateTime : reader.GetDateTime(ordinal),
			DbType.Binary => (byte[])value,
			DbType.String => Convert.ToString(value, CultureInfo.InvariantCulture)!,
			_ => throw new NotSupportedException($"Column type {column.GetDataType()} is not supported in backups."),
		};
	}
}
