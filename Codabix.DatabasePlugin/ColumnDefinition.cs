using System.Data.Common;
using System.Data.SQLite;
using System.Globalization;
using Microsoft.Data.SqlClient;
using MySqlConnector;
using Npgsql;

/// <summary>
/// A command: one SQL statement run on a database. DbPluginSettings.LoadCommand passes, in this order: the command's id,
/// the connection's id, its type, the SQL, the command timeout, the id of the query that gets a scalar/nonquery result,
/// the password, nullable, length, precision and scale of the @value parameter (the event's value), source (the
/// connection string), target (the database: sqlite, mysql/mariadb, postgresql or mssql) and format (of @value).
/// </summary>
internal sealed partial class ColumnDefinition
{
	public string GetId() => _id;

	private string Sql => _sql ?? "";

	private int? Timeout => _timeout;

	private string? ResultQueryId => _resultQueryId;

	private string? Password => _password;

	private string ConnectionString => _connectionString ?? "";

	private string ServerType => _serverType ?? "";

	private string? Format => _format;

	private DbConnection CreateConnection()
	{
		var builder = new DbConnectionStringBuilder { ConnectionString = ConnectionString };
		if (!string.IsNullOrEmpty(Password))
			builder["Password"] = Password;
		return ServerType.ToLowerInvariant() switch
		{
			"sqlite" => new SQLiteConnection(builder.ConnectionString),
			"mysql" or "mariadb" => new MySqlConnection(builder.ConnectionString),
			"postgresql" => new NpgsqlConnection(builder.ConnectionString),
			"mssql" => new SqlConnection(builder.ConnectionString),
			_ => throw new NotSupportedException("Unknown database (target): " + ServerType),
		};
	}

	/// <summary>Runs the command with the event's value as @value: the result's fields (a reader's first row, or the scalar/count under the query id).</summary>
	public ArgumentList Execute(object? value)
	{
		using var connection = CreateConnection();
		connection.Open();
		using var command = connection.CreateCommand();
		command.CommandText = Sql;
		if (Timeout is int timeout)
			command.CommandTimeout = timeout;
		if (Sql.Contains("@value", StringComparison.OrdinalIgnoreCase))
		{
			var parameter = command.CreateParameter();
			parameter.ParameterName = "@value";
			parameter.Value = (Format != null && value != null ? string.Format(CultureInfo.InvariantCulture, Format, value) : value) ?? DBNull.Value;
			if (_length is int length)
				parameter.Size = length;
			if (_precision is int precision)
				parameter.Precision = (byte)precision;
			if (_scale is int scale)
				parameter.Scale = (byte)scale;
			if (_nullable is bool nullable)
				parameter.IsNullable = nullable;
			command.Parameters.Add(parameter);
		}

		var fields = new List<(string field, object value)>();
		if (_type == DataKind.NonQuery)
			fields.Add((ResultQueryId ?? GetId(), command.ExecuteNonQuery()));
		else if (_type == DataKind.Scalar)
			fields.Add((ResultQueryId ?? GetId(), command.ExecuteScalar()));
		else
		{
			using var reader = command.ExecuteReader();
			if (reader.Read())
				for (int i = 0; i < reader.FieldCount; i++)
					fields.Add((reader.GetName(i), reader.IsDBNull(i) ? null : reader.GetValue(i)));
		}
		return new ArgumentList(fields);
	}
}
