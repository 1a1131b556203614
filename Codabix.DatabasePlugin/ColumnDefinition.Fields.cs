/*
 * Holds one command definition as immutable fields. These are a connection id, a DataKind result
 * kind, optional SQL text, timeout, result query id, password, nullability, length, precision and
 * scale facets, connection string, server type and format. The constructor only copies its
 * arguments, so nulls passed for the optional values stay null.
 */
using Codabix;

internal sealed partial class ColumnDefinition
{
	readonly string _connectionId;
	readonly DataKind _type;
	readonly string? _sql;
	readonly int? _timeout;
	readonly string? _resultQueryId;
	readonly string? _password;
	readonly bool? _nullable;
	readonly int? _length;
	readonly int? _precision;
	readonly int? _scale;
	readonly string? _connectionString;
	readonly string? _serverType;
	readonly string? _format;
	readonly string _id;

	/// <summary>
	/// Parameter order differs from field order. Here id comes first, while its field is declared
	/// last.
	/// </summary>
	public ColumnDefinition(string id, string connectionId, DataKind type, string? sql, int? timeout, string? resultQueryId, string? password, bool? nullable, int? length, int? precision, int? scale, string? connectionString, string? serverType, string? format)
	{
		_id = id;
		_connectionId = connectionId;
		_type = type;
		_sql = sql;
		_timeout = timeout;
		_resultQueryId = resultQueryId;
		_password = password;
		_nullable = nullable;
		_length = length;
		_precision = precision;
		_scale = scale;
		_connectionString = connectionString;
		_serverType = serverType;
		_format = format;
	}
}
