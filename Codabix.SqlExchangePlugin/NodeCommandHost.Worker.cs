using Codabix;
using Codabix.Configuration;
using Codabix.SqlExchangePlugin;
using Microsoft.Data.SqlClient;
using MySqlConnector;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Specifies an operation on the database of a channel (the entity methods).
/// </summary>
internal enum ChannelOperation
{
	BrowseTables,
	BrowseProcedures,
	Browse,
}

/// <summary>
/// Specifies whether the nodes of a table read (and write) one row, or all rows as array values.
/// </summary>
internal enum RowMode
{
	Single,
	Multiple,
}

/// <summary>
/// The column a node of a table stands for.
/// </summary>
internal sealed class SqlChannelNodeSettings
{
	public SqlChannelNodeSettings(string columnName)
	{
		ColumnName = columnName;
	}

	public string ColumnName { get; }
}

/// <summary>
/// The settings of the nodes the SQL channels have connected (<c>node.Settings.Parent</c> is the node's <see cref="SqlChannelNodeSettings"/>).
/// </summary>
internal static class SqlChannelNodeSettingsExtensions
{
	private static readonly ConcurrentDictionary<long, NodeSettings> settings = new();

	public static void SetSqlSettings(ICodabixNode node, SqlChannelNodeSettings? value)
	{
		if (value == null)
			settings.TryRemove(node.Identifier.Local, out _);
		else
			settings[node.Identifier.Local] = new NodeSettings(value);
	}

	extension(ICodabixNode node)
	{
		public NodeSettings Settings => settings.TryGetValue(node.Identifier.Local, out var value) ? value : new NodeSettings(null);
	}

	internal sealed class NodeSettings
	{
		public NodeSettings(SqlChannelNodeSettings? parent)
		{
			Parent = parent;
		}

		public SqlChannelNodeSettings? Parent { get; }
	}
}

internal sealed partial class NodeCommandHost : IDisposable
{
	private readonly List<(long TableNode, RowMode Mode, List<NodeValueRow> Rows, int Interval, string Table, string? Schema, string? Sql)> subscribedReads = new();
	private DateTime nextSubscriptionRead = DateTime.MaxValue;

	internal enum ExecutionMode
	{
		ReadNodeValues,
		ReadSubscriptionsCreated,
		ReadSubscriptionsRemoved,
		WriteNodeValues,
		ExecuteCommand,
		Operation,
		nj = ExecuteCommand,
	}

	private partial struct ExecutionRequest
	{
		public ExecutionMode RequestType => requestType;

		public List<NodeValueRow>? NodeSettPairs { get => values; init => values = value; }

		public long FolderRootNodeIdentifier { get => requestId; init => requestId = value; }

		public (string, string?) FolderBasicIdentifiers { get => keyPair; init => keyPair = value; }

		public string? FolderSqlExpression { get => sqlText; init => sqlText = value; }

		public RowMode FolderRowMode { get => (RowMode)priority; init => priority = (int)value; }

		public IReadOnlyList<(int?, bool)>? Subscriptions { get => sortKeys; init => sortKeys = value; }

		public List<Action>? CompletionActions { get => payload as List<Action>; init => payload = value; }

		public Action<IReadOnlyList<CodabixNodeValueStatus?>>? WriteCompletionAction { get => payload as Action<IReadOnlyList<CodabixNodeValueStatus?>>; init => payload = value; }

		public IReadOnlyList<CodabixNodeArgument>? Arguments { get => arguments; init => arguments = value; }

		/// <summary>The callback that runs a command with the connection (or gets the error).</summary>
		public void SetCompletionCallback(Action<ExceptionDispatchInfo?, DbConnection?> callback) => payload = callback;

		public object? Payload { get => payload; init => payload = value; }
	}

	private sealed partial class NodeValueRow
	{
		public NodeValueRow(ICodabixNode node, SqlChannelNodeSettings settings)
		{
			this.node = node;
			key = settings.ColumnName;
		}

		public NodeValueRow(CodabixWriteNodeValueTuple tuple, SqlChannelNodeSettings settings)
			: this(tuple.Node, settings)
		{
			value = tuple.Value;
		}

		public ICodabixNode Node => node!;

		public string ColumnName => (string)key!;

		public CodabixNodeValue Value => value;
	}

	public void Start()
	{
		var settings = (SqlChannelSettings)entity.Settings;
		using (entityService.LockRead())
		{
			settings.Load();
			serverType = settings.ServerType;
			connectionText = settings.Server;
			port = settings.Port;
			useSsl = settings.UseSsl;
			databaseName = settings.DatabaseName;
			userName = settings.Username;
			password = settings.Password;
			commandTimeout = settings.CommandTimeout;
			batchSize = settings.DefaultPageSize;
			dateTimeInterpretation = settings.DateTimeInterpretation;
			connectionText = CreateConnectionString(settings);
		}
		if (timeout.HasValue)
			entity.Status.Update(-1, LicenceRefusal);

		running = true;
		workerThread = new Thread(Run) { IsBackground = true, Name = "SQL Exchange " + entity.Name };
		workerThread.Start();

		using (entityService.LockWrite())
		{
			foreach (var table in entity.Tables)
				ConnectTable(table);
			foreach (var operation in entity.Procedures.Cast<ExchangeOperation>().Concat(entity.Functions))
				ConnectOperation(operation);
		}
	}

	public void PrepareStop()
	{
		using (entityService.LockWrite())
		{
			foreach (var (table, (r1, w1, r2, w2, h1, h2)) in subscriptions.ToList())
			{
				table.Columns.CollectionChangedRecursive -= h1;
				table.ColumnsSet.CollectionChangedRecursive -= h2;
				DisconnectColumns(table.Columns, r1, w1);
				DisconnectColumns(table.ColumnsSet, r2, w2);
			}
			subscriptions.Clear();
			foreach (var operation in entity.Procedures.Cast<ExchangeOperation>().Concat(entity.Functions))
			{
				if (operation.NodeCommand is { } command)
					operation.Binding.Node?.UnregisterCommand(command);
				operation.NodeCommand = null!;
			}
		}
	}

	public void Dispose()
	{
		lock (pendingRequests)
			running = false;
		requestSignal.Release();
		workerThread?.Join();
	}

	/// <summary>Queues a request for the worker thread.</summary>
	private void AddExchangeOperationContext(ExecutionRequest request)
	{
		if (!TryEnqueueOperation(request))
			CompleteRequest(request, ExceptionDispatchInfo.Capture(new InvalidOperationException("The channel is stopped.")));
	}

	/// <summary>Queues a request for the worker thread: false when the worker has stopped.</summary>
	private bool TryEnqueueOperation(ExecutionRequest request)
	{
		lock (pendingRequests)
		{
			if (!running)
				return false;
			pendingRequests.Add(request);
		}
		requestSignal.Release();
		return true;
	}

	/// <summary>Runs an operation of the channel (browsing the database) on the worker thread.</summary>
	public Task RunOperationAsync(ChannelOperation operation, (string?, string?) table, long? rowId)
	{
		var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
		var request = new ExecutionRequest(ExecutionMode.Operation) { FolderBasicIdentifiers = (table.Item1!, table.Item2), FolderRootNodeIdentifier = rowId ?? 0 };
		request.SetCompletionCallback((error, connection) =>
		{
			try
			{
				error?.Throw();
				RunOperation(connection!, operation, table, rowId);
				tcs.SetResult();
			}
			catch (Exception ex)
			{
				tcs.TrySetException(ex);
			}
		});
		if (!TryEnqueueOperation(request))
			throw new InvalidOperationException("Not Connected.");
		return tcs.Task;
	}

	/// <summary>Adds the columns of a table to its column set.</summary>
	public Task BrowseColumns(ChannelOperation operation, (string?, string?) table, long rowId) => RunOperationAsync(operation, table, rowId);

	/// <summary>Writes one row of values (the arguments, by column name) to a table.</summary>
	public Task WriteRows((string, string?) table, long rowId, string columnPath, IReadOnlyList<CodabixNodeArgument> arguments)
	{
		var tcs = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
		var request = new ExecutionRequest(ExecutionMode.WriteNodeValues)
		{
			FolderBasicIdentifiers = table,
			FolderRootNodeIdentifier = rowId,
			Arguments = arguments,
			NodeSettPairs = new List<NodeValueRow>(),
		};
		request.SetCompletionCallback((error, _) =>
		{
			if (error != null)
				tcs.TrySetException(error.SourceException);
			else
				tcs.TrySetResult();
		});
		if (!TryEnqueueOperation(request))
			throw new InvalidOperationException("Not Connected.");
		return tcs.Task;
	}

	private void ConnectTable(TableEntity table)
	{
		var tableNode = table.Binding.Node;
		if (tableNode == null || subscriptions.ContainsKey(table))
			return;

		var r1 = new SqlNodeReader(this, tableNode, table, false);
		var w1 = new SqlNodeWriter(this, tableNode, table, false);
		var r2 = new SqlNodeReader(this, tableNode, table, true);
		var w2 = new SqlNodeWriter(this, tableNode, table, true);
		NotifyCollectionChangedRecursiveEventHandler h1 = (sender, e) => OnColumnsChanged(e, r1, w1);
		NotifyCollectionChangedRecursiveEventHandler h2 = (sender, e) => OnColumnsChanged(e, r2, w2);
		ConnectColumns(table.Columns, r1, w1);
		ConnectColumns(table.ColumnsSet, r2, w2);
		table.Columns.CollectionChangedRecursive += h1;
		table.ColumnsSet.CollectionChangedRecursive += h2;
		subscriptions[table] = (r1, w1, r2, w2, h1, h2);
	}

	private void OnColumnsChanged(NotifyCollectionChangedEventArgs e, SqlNodeReader reader, SqlNodeWriter writer)
	{
		if (e.OldItems != null)
			DisconnectColumns(e.OldItems.OfType<ColumnEntity>(), reader, writer);
		if (e.NewItems != null)
			ConnectColumns(e.NewItems.OfType<ColumnEntity>(), reader, writer);
	}

	private static void ConnectColumns(IEnumerable<ColumnEntity> columns, SqlNodeReader reader, SqlNodeWriter writer)
	{
		foreach (var column in columns)
		{
			if (column.Binding.Node is not { } node)
				continue;
			SqlChannelNodeSettingsExtensions.SetSqlSettings(node, new SqlChannelNodeSettings(string.IsNullOrEmpty(column.Path) ? node.Name : column.Path));
			node.RegisterReader(reader, 100);
			node.RegisterWriter(writer, 100);
		}
	}

	private static void DisconnectColumns(IEnumerable<ColumnEntity> columns, SqlNodeReader reader, SqlNodeWriter writer)
	{
		foreach (var column in columns)
		{
			if (column.Binding.Node is not { } node)
				continue;
			node.UnregisterReader(reader, 100);
			node.UnregisterWriter(writer, 100);
			SqlChannelNodeSettingsExtensions.SetSqlSettings(node, null);
		}
	}

	private void ConnectOperation(ExchangeOperation operation)
	{
		if (operation.Binding.Node is not { } node)
			return;
		operation.NodeCommand = new NodeCommandAdapter(this, node, operation);
		node.RegisterCommand(operation.NodeCommand);
	}

	private void Run()
	{
		DbConnection? connection = null;
		try
		{
			while (true)
			{
				var wait = nextSubscriptionRead == DateTime.MaxValue ? Timeout.InfiniteTimeSpan : nextSubscriptionRead - DateTime.UtcNow;
				requestSignal.Wait(wait < TimeSpan.Zero ? TimeSpan.Zero : wait);

				List<ExecutionRequest> requests;
				lock (pendingRequests)
				{
					if (!running)
						break;
					requests = pendingRequests.ToList();
					pendingRequests.Clear();
				}

				foreach (var request in requests)
				{
					if (request.RequestType == ExecutionMode.ReadSubscriptionsCreated || request.RequestType == ExecutionMode.ReadSubscriptionsRemoved)
					{
						UpdateSubscriptions(request);
						continue;
					}

					Execute(ref connection, request);
				}

				if (DateTime.UtcNow >= nextSubscriptionRead)
					ReadSubscriptions(ref connection);
			}
		}
		finally
		{
			connection?.Dispose();
			List<ExecutionRequest> requests;
			lock (pendingRequests)
			{
				requests = pendingRequests.ToList();
				pendingRequests.Clear();
			}
			foreach (var request in requests)
				CompleteRequest(request, ExceptionDispatchInfo.Capture(new InvalidOperationException("The channel is stopped.")));
		}
	}

	private void Execute(ref DbConnection? connection, ExecutionRequest request)
	{
		ExceptionDispatchInfo? error = null;
		try
		{
			connection = Connect(connection);
			switch (request.RequestType)
			{
				case ExecutionMode.ReadNodeValues:
					WriteReadValues(ReadTable(connection, request.FolderBasicIdentifiers, request.FolderSqlExpression, request.FolderRowMode, request.NodeSettPairs!));
					break;
				case ExecutionMode.WriteNodeValues:
					WriteTable(connection, request);
					break;
				case ExecutionMode.ExecuteCommand:
				case ExecutionMode.Operation:
					((Action<ExceptionDispatchInfo?, DbConnection?>)request.Payload!)(null, connection);
					return;
			}
		}
		catch (Exception ex)
		{
			error = ExceptionDispatchInfo.Capture(ex);
			entity.LogError(ex, "SQL Exchange: {0}", ex.Message);
			// a read without licence volume answers the refusal (another failed read keeps the nodes' values)
			if (timeout.HasValue && request.RequestType == ExecutionMode.ReadNodeValues)
				WriteReadValues(request.NodeSettPairs!.Select(row => new CodabixWriteNodeValueTuple(row.Node, new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message)))).ToList());
			if (connection is { State: not ConnectionState.Open })
			{
				connection.Dispose();
				connection = null;
			}
		}

		CompleteRequest(request, error);
	}

	private void CompleteRequest(ExecutionRequest request, ExceptionDispatchInfo? error)
	{
		switch (request.Payload)
		{
			case List<Action> actions:
				actions.ForEach(action => action());
				break;
			case Action<IReadOnlyList<CodabixNodeValueStatus?>> writeCompleted:
				var status = error == null ? new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Good, null) : new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, error.SourceException.Message);
				writeCompleted(request.NodeSettPairs!.Select(_ => (CodabixNodeValueStatus?)status).ToList());
				break;
			case Action<ExceptionDispatchInfo?, DbConnection?> callback when error != null || request.RequestType == ExecutionMode.WriteNodeValues:
				callback(error, null);
				break;
		}
	}

	private DbConnection Connect(DbConnection? connection)
	{
		if (connection is { State: ConnectionState.Open })
			return connection;

		connection?.Dispose();
		if (timeout.HasValue)
			throw new InvalidOperationException(LicenceRefusal);
		connection = serverType switch
		{
			SqlChannelServerType.MySQL => new MySqlConnection(connectionText),
			SqlChannelServerType.MSSQL => new SqlConnection(connectionText),
			SqlChannelServerType.PostgreSQL => new NpgsqlConnection(connectionText),
			SqlChannelServerType.Oracle => new OracleConnection(connectionText),
			SqlChannelServerType.ODBC => new OdbcConnection(connectionText),
			SqlChannelServerType.SQLite => new SQLiteConnection(connectionText),
			_ => throw new NotSupportedException(serverType.ToString()),
		};
		try
		{
			connection.Open();
		}
		catch
		{
			connection.Dispose();
			throw;
		}

		entity.Status.Update(100, "Connected.");
		return connection;
	}

	private string CreateConnectionString(SqlChannelSettings settings)
	{
		string? plainPassword = password;
		if (!string.IsNullOrEmpty(password) && Codabix.Security.CodabixPasswordSecurity.Instance is { } security && security.TryDecryptPassword(password, out var decrypted))
			plainPassword = decrypted;

		int connectTimeout = settings.ConnectTimeout;
		bool windowsAuthentication = settings.UseWindowsAuthentication;
		switch (serverType)
		{
			case SqlChannelServerType.MySQL:
				var mySql = new MySqlConnectionStringBuilder { Server = connectionText, Database = databaseName, UserID = userName, Password = plainPassword, SslMode = useSsl ? MySqlSslMode.Required : MySqlSslMode.None, ConnectionTimeout = (uint)connectTimeout, DefaultCommandTimeout = (uint)commandTimeout };
				if (port > 0)
					mySql.Port = (uint)port;
				return mySql.ConnectionString;
			case SqlChannelServerType.MSSQL:
				return new SqlConnectionStringBuilder { DataSource = port > 0 ? connectionText + "," + port : connectionText, InitialCatalog = databaseName, IntegratedSecurity = windowsAuthentication, UserID = windowsAuthentication ? "" : userName, Password = windowsAuthentication ? "" : plainPassword, Encrypt = useSsl, ConnectTimeout = connectTimeout, CommandTimeout = commandTimeout }.ConnectionString;
			case SqlChannelServerType.PostgreSQL:
				var postgres = new NpgsqlConnectionStringBuilder { Host = connectionText, Database = databaseName, Username = userName, Password = plainPassword, SslMode = useSsl ? SslMode.Require : SslMode.Disable, Timeout = connectTimeout, CommandTimeout = commandTimeout };
				if (port > 0)
					postgres.Port = port;
				return postgres.ConnectionString;
			case SqlChannelServerType.Oracle:
				return new OracleConnectionStringBuilder { DataSource = connectionText + ":" + (port > 0 ? port : 1521) + "/" + databaseName, UserID = windowsAuthentication ? "/" : userName, Password = windowsAuthentication ? "" : plainPassword, ConnectionTimeout = connectTimeout }.ConnectionString;
			case SqlChannelServerType.ODBC:
				var odbc = new OdbcConnectionStringBuilder { Dsn = databaseName };
				if (!windowsAuthentication && !string.IsNullOrEmpty(userName))
				{
					odbc["Uid"] = userName;
					odbc["Pwd"] = plainPassword;
				}
				return odbc.ConnectionString;
			default:
				return new SQLiteConnectionStringBuilder { DataSource = databaseName, DefaultTimeout = commandTimeout }.ConnectionString;
		}
	}

	private DbCommand CreateCommand(DbConnection connection, string sql)
	{
		var command = connection.CreateCommand();
		command.CommandText = sql;
		command.CommandTimeout = commandTimeout;
		return command;
	}

	private string QuoteName(string name) => serverType switch
	{
		SqlChannelServerType.MySQL => "`" + name.Replace("`", "``") + "`",
		SqlChannelServerType.MSSQL => "[" + name.Replace("]", "]]") + "]",
		_ => "\"" + name.Replace("\"", "\"\"") + "\"",
	};

	private string QuoteTable((string Name, string? Schema) table) => (table.Schema == null ? "" : QuoteName(table.Schema) + ".") + QuoteName(table.Name);

	/// <summary>Adds a parameter to a command: the text that stands for it in the SQL.</summary>
	private string AddParameter(DbCommand command, object? value)
	{
		var parameter = command.CreateParameter();
		parameter.ParameterName = (serverType == SqlChannelServerType.Oracle ? "" : "@") + "p" + command.Parameters.Count;
		parameter.Value = value ?? DBNull.Value;
		command.Parameters.Add(parameter);
		return serverType switch
		{
			SqlChannelServerType.ODBC => "?",
			SqlChannelServerType.Oracle => ":" + parameter.ParameterName,
			_ => parameter.ParameterName,
		};
	}

	/// <summary>Reads the columns of the nodes from a table: the values for the nodes.</summary>
	private List<CodabixWriteNodeValueTuple> ReadTable(DbConnection connection, (string, string?) table, string? sql, RowMode mode, List<NodeValueRow> rows)
	{
		var columns = rows.Select(row => row.ColumnName).Distinct().ToList();
		using var command = CreateCommand(connection, "SELECT " + string.Join(", ", columns.Select(QuoteName)) + " FROM " + QuoteTable(table) + " " + sql);
		var values = columns.ToDictionary(column => column, _ => new List<object?>());
		using (var reader = command.ExecuteReader())
		{
			while ((mode == RowMode.Multiple ? values[columns[0]].Count < (batchSize > 0 ? batchSize : int.MaxValue) : values[columns[0]].Count == 0) && reader.Read())
			{
				for (int i = 0; i < columns.Count; i++)
					values[columns[i]].Add(reader.IsDBNull(i) ? null : reader.GetValue(i));
			}
		}

		var timestamp = DateTime.UtcNow;
		var result = new List<CodabixWriteNodeValueTuple>();
		foreach (var row in rows)
		{
			var columnValues = values[row.ColumnName];
			var type = row.Node.ValueType;
			object? value;
			if (mode == RowMode.Multiple)
			{
				var elementType = CodabixType.GetUnderlyingType(type?.TypeCode ?? CodabixTypeCode.String, false);
				var array = Array.CreateInstance(elementType, columnValues.Count);
				for (int i = 0; i < columnValues.Count; i++)
					array.SetValue(ConvertValue(columnValues[i], elementType), i);
				value = Activator.CreateInstance(typeof(CodabixArray<>).MakeGenericType(elementType), array);
			}
			else if (columnValues.Count == 0)
			{
				result.Add(new CodabixWriteNodeValueTuple(row.Node, new CodabixNodeValue(null, CodabixNodeValueStatusCode.Bad, timestamp)));
				continue;
			}
			else
			{
				value = ConvertValue(columnValues[0], CodabixType.GetUnderlyingType(type?.TypeCode ?? CodabixTypeCode.String, false));
			}

			result.Add(new CodabixWriteNodeValueTuple(row.Node, new CodabixNodeValue(value, timestamp)));
		}

		return result;
	}

	private object? ConvertValue(object? value, Type type)
	{
		if (value == null)
			return null;
		if (value is DateTime dateTime)
		{
			if (dateTime.Kind == DateTimeKind.Unspecified)
				dateTime = dateTimeInterpretation == SqlChannelDateTimeInterpretation.Local ? DateTime.SpecifyKind(dateTime, DateTimeKind.Local).ToUniversalTime() : DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
			value = dateTime;
		}
		if (type == typeof(string))
			return value is DateTime d ? d.ToString("O") : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
		if (type.IsInstanceOfType(value))
			return value;
		return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>Passes values read from the database to their nodes.</summary>
	private void WriteReadValues(List<CodabixWriteNodeValueTuple> values)
	{
		using var nodeLock = entityService.LockWrite();
		nodeLock.WriteNodeValuesScheduled(values, CodabixWriteNodeValueMode.Combine);
	}

	/// <summary>Writes the values of nodes (or of arguments) as a new row of a table, or with the UPDATE of the write SQL expression.</summary>
	private void WriteTable(DbConnection connection, ExecutionRequest request)
	{
		var columns = request.Arguments != null
			? request.Arguments.Select(argument => (argument.Name, (object?)argument.Value)).ToList()
			: request.NodeSettPairs!.Select(row => (row.ColumnName, row.Value?.Value)).ToList();
		if (columns.Count == 0)
			return;

		if (request.FolderRowMode == RowMode.Multiple)
			columns = columns.Select(column => (column.Item1, column.Item2 is System.Collections.IEnumerable values and not string ? (object?)values.Cast<object?>().ToArray() : column.Item2)).ToList();
		int rowCount = request.FolderRowMode == RowMode.Multiple ? columns.Max(column => column.Item2 is Array array ? array.Length : 1) : 1;
		using var transaction = connection.BeginTransaction();
		for (int i = 0; i < rowCount; i++)
		{
			using var command = CreateCommand(connection, "");
			command.Transaction = transaction;
			var parameters = columns.Select(column => AddParameter(command, request.FolderRowMode == RowMode.Multiple && column.Item2 is Array array ? (i < array.Length ? array.GetValue(i) : null) : column.Item2)).ToList();
			command.CommandText = string.IsNullOrEmpty(request.FolderSqlExpression)
				? "INSERT INTO " + QuoteTable(request.FolderBasicIdentifiers) + " (" + string.Join(", ", columns.Select(column => QuoteName(column.Item1))) + ") VALUES (" + string.Join(", ", parameters) + ")"
				: "UPDATE " + QuoteTable(request.FolderBasicIdentifiers) + " SET " + string.Join(", ", columns.Select((column, index) => QuoteName(column.Item1) + " = " + parameters[index])) + " " + request.FolderSqlExpression;
			command.ExecuteNonQuery();
		}
		transaction.Commit();
	}

	private void UpdateSubscriptions(ExecutionRequest request)
	{
		var nodes = request.NodeSettPairs!.Select(row => row.Node.Identifier.Local).ToHashSet();
		foreach (var subscription in subscribedReads)
			subscription.Rows.RemoveAll(row => nodes.Contains(row.Node.Identifier.Local));
		subscribedReads.RemoveAll(subscription => subscription.Rows.Count == 0);

		if (request.RequestType == ExecutionMode.ReadSubscriptionsCreated)
		{
			var rows = request.NodeSettPairs!;
			for (int i = 0; i < rows.Count; i++)
			{
				int interval = Math.Max(request.Subscriptions![i].Item1 ?? 1000, 100);
				var (table, schema) = request.FolderBasicIdentifiers;
				int index = subscribedReads.FindIndex(s => s.TableNode == request.FolderRootNodeIdentifier && s.Mode == request.FolderRowMode && s.Interval == interval);
				if (index < 0)
					subscribedReads.Add((request.FolderRootNodeIdentifier, request.FolderRowMode, new List<NodeValueRow> { rows[i] }, interval, table, schema, request.FolderSqlExpression));
				else
					subscribedReads[index].Rows.Add(rows[i]);
			}
		}

		nextSubscriptionRead = subscribedReads.Count == 0 ? DateTime.MaxValue : DateTime.UtcNow;
	}

	private void ReadSubscriptions(ref DbConnection? connection)
	{
		var now = DateTime.UtcNow;
		foreach (var subscription in subscribedReads)
		{
			Execute(ref connection, new ExecutionRequest(ExecutionMode.ReadNodeValues)
			{
				NodeSettPairs = subscription.Rows,
				FolderRootNodeIdentifier = subscription.TableNode,
				FolderBasicIdentifiers = (subscription.Table, subscription.Schema),
				FolderSqlExpression = subscription.Sql,
				FolderRowMode = subscription.Mode,
			});
		}

		nextSubscriptionRead = subscribedReads.Count == 0 ? DateTime.MaxValue : now.AddMilliseconds(subscribedReads.Min(s => s.Interval));
	}
}
