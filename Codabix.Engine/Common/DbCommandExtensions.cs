/*
 * Builds parameters and provider-specific SQL on a DbCommand. The provider is chosen by the
 * command's connection type: MySQL, SQL Server, or otherwise SQLite-style SQL.
 * GetNextSequenceValue reserves a block of IDs by changing the command's text and parameters, and
 * clears the parameters after use so the same command can run again.
 */
using System;
using System.Data.Common;
using MySqlConnector;
using Microsoft.Data.SqlClient;

namespace Codabix.Common
{
	public static class DbCommandExtensions
	{
		/// <summary>
		/// Boxes the int and passes it to the object overload.
		/// </summary>
		public static DbParameter AddParameterExt(this DbCommand cmd, string parameterName, int value) =>
			AddParameterExt(cmd, parameterName, (object)value);

		public static DbParameter AddParameterExt(this DbCommand cmd, string parameterName, object value)
		{
			// Names must carry the '@' or ':' prefix themselves, because the name is passed to the
			// provider unchanged.
			if (!(parameterName.StartsWith("@", StringComparison.Ordinal) || parameterName.StartsWith(":", StringComparison.Ordinal)))
				throw new ArgumentException($"Parameter name for {nameof(AddParameterExt)} has to start with '@' or ':'.");
			// Enums are stored as their underlying numeric value, so an enum backed by byte
			// becomes a byte; null passes through unchanged.
			if (value != null && value.GetType().IsEnum)
				value = Convert.ChangeType(value, value.GetType().GetEnumUnderlyingType());
			var param = cmd.CreateParameter();
			param.ParameterName = parameterName;
			param.Value = value;
			cmd.Parameters.Add(param);
			return param;
		}

		public static DbParameter AddParameterExt(this DbCommand cmd, string parameterName, System.Data.DbType type, int? size = null)
		{
			if (!(parameterName.StartsWith("@", StringComparison.Ordinal) || parameterName.StartsWith(":", StringComparison.Ordinal)))
				throw new ArgumentException($"Parameter name for {nameof(AddParameterExt)} has to start with '@' or ':'.");
			var param = cmd.CreateParameter();
			param.ParameterName = parameterName;
			param.DbType = type;
			if (size.HasValue)
				param.Size = size.Value;
			cmd.Parameters.Add(param);
			return param;
		}

		/// <summary>
		/// Turns each backslash-quote pair into a plain double quote before setting the text.
		/// </summary>
		public static void SetCommandTextExt(this DbCommand cmd, string commandText) =>
			cmd.CommandText = commandText.Replace("\\\"", "\"");

		public static string GetSqlForGettingLastInsertedID(this DbCommand cmd)
		{
			if (cmd.IsMySqlCommand()) return "SELECT CAST(LAST_INSERT_ID() AS SIGNED)";
			if (cmd.IsMsSqlCommand()) return "SELECT CAST(SCOPE_IDENTITY() AS BIGINT)";
			return "SELECT last_insert_rowid()";
		}

		public static string GetNowExpression(this DbCommand cmd)
		{
			if (cmd.IsMySqlCommand()) return "UTC_TIMESTAMP";
			if (cmd.IsMsSqlCommand()) return "SYSUTCDATETIME()";
			return "CURRENT_TIMESTAMP";
		}

		/// <summary>
		/// Reserves count consecutive IDs and returns the first one; a count below 1 throws.
		/// </summary>
		public static long GetNextSequenceValue(this DbCommand cmd, string seqName, int count = 1)
		{
			if (count < 1) throw new ArgumentOutOfRangeException();
			long start;
			if (cmd.IsMySqlCommand())
			{
				// LAST_INSERT_ID(expr) records the new upper end of the range: with next_high 10
				// and count 5, the row becomes 15, and a new key starts at count.
				cmd.CommandText = "INSERT INTO btm_key (key_name, next_high) VALUES (@SequenceName, LAST_INSERT_ID(@SequenceCount)) ON DUPLICATE KEY UPDATE next_high = LAST_INSERT_ID(next_high + @SequenceCount); ";
				cmd.AddParameterExt("@SequenceName", seqName);
				cmd.AddParameterExt("@SequenceCount", count);
				int affected = cmd.ExecuteNonQuery();
				cmd.Parameters.Clear();
				if (affected <= 0) throw new ArgumentException("Failed to obtain next sequence value.");
				cmd.CommandText = cmd.GetSqlForGettingLastInsertedID();
				// The first ID is the upper end minus count-1, so 15 - 4 gives 11, covering 11 to
				// 15.
				start = (long)cmd.ExecuteScalar()! - (count - 1);
			}
			else if (cmd.IsMsSqlCommand())
			{
				if (count == 1)
				{
					cmd.CommandText = $"SELECT NEXT VALUE FOR {Database.QuoteIdentifier(seqName, Database.IdentifierQuoteChar.Default)}";
					start = (long)cmd.ExecuteScalar()!;
				}
				else
				{
					// A range larger than one is read from fn_get_sequence_range, whose single
					// result is taken as the first ID.
					cmd.CommandText = "SELECT result FROM fn_get_sequence_range(@SequenceName, @SequenceCount)";
					cmd.AddParameterExt("@SequenceName", seqName);
					cmd.AddParameterExt("@SequenceCount", count);
					start = (long)cmd.ExecuteScalar()!;
					cmd.Parameters.Clear();
				}
			}
			else
			{
				// The range is reserved by two separate commands, so without a transaction another
				// insert could fall between them.
				if (count > 1 && cmd.Transaction == null)
				{
					throw new InvalidOperationException(
						$"{nameof(count)} parameter must be 1 while there is no transaction. Call {nameof(DbConnectionExtensions.BeginTransactionExt)} first.");
				}

				// Inserting NULL into an INTEGER PRIMARY KEY takes the next rowid after the
				// current maximum, and that rowid becomes the first ID.
				cmd.CommandText = $"CREATE TABLE IF NOT EXISTS {Database.QuoteIdentifier($"seq_{seqName}", Database.IdentifierQuoteChar.Default)} (seq INTEGER PRIMARY KEY);\n"
					+ $"INSERT INTO {Database.QuoteIdentifier($"seq_{seqName}", Database.IdentifierQuoteChar.Default)} (seq) VALUES (NULL);\n"
					+ GetSqlForGettingLastInsertedID(cmd);
				start = (long)cmd.ExecuteScalar()!;

				if (count > 1)
				{
					cmd.CommandText = $"CREATE TABLE IF NOT EXISTS {Database.QuoteIdentifier($"seq_{seqName}", Database.IdentifierQuoteChar.Default)} (seq INTEGER PRIMARY KEY);\n"
						+ $"INSERT INTO {Database.QuoteIdentifier($"seq_{seqName}", Database.IdentifierQuoteChar.Default)} (seq) VALUES (@MaxSeq);\n";
					// Storing the last ID moves the table's maximum, so the next call starts after
					// the block: with start 7 and count 3, 9 is stored and the next call gets 10.
					cmd.AddParameterExt("@MaxSeq", checked(start + count - 1));
					cmd.ExecuteNonQuery();
					cmd.Parameters.Clear();
				}
			}
			// The last ID of the range is checked, and checked arithmetic throws OverflowException
			// if it passes long.MaxValue.
			Database.ValidateGeneratedID(checked(start + count - 1));
			return start;
		}

		/// <summary>
		/// Reads column 0 of the first row as an int and disposes the reader before returning; an
		/// empty result throws InvalidOperationException.
		/// </summary>
		internal static int ReadFirstInt32(this DbCommand command)
		{
			int ret;
			using (var reader = command.ExecuteReader())
			{
				if (!reader.Read()) throw new InvalidOperationException();
				ret = reader.GetInt32(0);
			}

			return ret;
		}

		internal static bool IsMySqlCommand(this DbCommand command) =>
			command.Connection.IsMySql();

		internal static bool IsMsSqlCommand(this DbCommand command) =>
			command.Connection.IsMSSQL();
	}
}
