using Codabix;
using Codabix.SqlExchangePlugin;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;

internal sealed partial class NodeCommandHost
{
	internal sealed partial class NodeCommandAdapter
	{
		internal sealed class CommandState
		{
			public CodabixNodeCommandContext Context = null!;

			public NodeCommandAdapter Command = null!;

			public TaskCompletionSource CompletionSource = null!;

			/// <summary>Runs the operation with the connection of the worker (or passes on its error).</summary>
			public void OnCompleted(ExceptionDispatchInfo? error, DbConnection? connection)
			{
				try
				{
					error?.Throw();
					Command.host.ExecuteOperation(connection!, Command.node, Command.operation, Context);
					CompletionSource.SetResult();
				}
				catch (Exception ex)
				{
					Command.host.entity.LogError(ex, "SQL Exchange: {0}", ex.Message);
					CompletionSource.TrySetException(ex);
				}
			}
		}
	}

	/// <summary>Runs a procedure (or a function) with the values of its In nodes (or the command's arguments of the same names) and passes its Out parameters to the Out nodes and the output arguments.</summary>
	private void ExecuteOperation(DbConnection connection, ICodabixNode node, ExchangeOperation operation, CodabixNodeCommandContext context)
	{
		var inputs = operation.In.Where(p => p.Binding.Node != null).Select(p => (p.Binding.Node.Name, p.Binding.Node.Value?.Value)).ToList();
		foreach (var argument in context.InputArguments ?? Array.Empty<CodabixNodeArgument>())
		{
			int index = inputs.FindIndex(p => p.Name == argument.Name);
			if (index >= 0)
				inputs[index] = (argument.Name, argument.Value);
			else
				inputs.Add((argument.Name, argument.Value));
		}
		var outputs = operation.Out.Where(p => p.Binding.Node != null).Select(p => p.Binding.Node).ToList();

		using var command = CreateCommand(connection, "");
		var values = new Dictionary<string, object?>();
		if (operation.HasReturnValue)
		{
			command.CommandText = "SELECT " + FunctionSchema(connection, node.Name) + QuoteName(node.Name) + "(" + string.Join(", ", inputs.Select(p => AddParameter(command, p.Value))) + ")" + (serverType == SqlChannelServerType.Oracle ? " FROM DUAL" : "");
			var result = command.ExecuteScalar();
			values[outputs.FirstOrDefault()?.Name ?? "ReturnValue"] = result is DBNull ? null : result;
		}
		else
		{
			command.CommandText = node.Name;
			command.CommandType = CommandType.StoredProcedure;
			foreach (var (name, value) in inputs)
			{
				var parameter = command.CreateParameter();
				parameter.ParameterName = ParameterName(name);
				parameter.Value = value ?? DBNull.Value;
				parameter.Direction = outputs.Any(o => o.Name == name) ? ParameterDirection.InputOutput : ParameterDirection.Input;
				command.Parameters.Add(parameter);
			}
			foreach (var output in outputs.Where(o => !inputs.Any(p => p.Name == o.Name)))
			{
				var parameter = command.CreateParameter();
				parameter.ParameterName = ParameterName(output.Name);
				parameter.DbType = ToDbType(output.ValueType);
				parameter.Size = 4000;
				parameter.Direction = ParameterDirection.Output;
				command.Parameters.Add(parameter);
			}
			command.ExecuteNonQuery();
			foreach (var output in outputs)
			{
				var value = command.Parameters[ParameterName(output.Name)].Value;
				values[output.Name] = value is DBNull ? null : value;
			}
		}

		var timestamp = DateTime.UtcNow;
		WriteReadValues(outputs.Where(o => values.ContainsKey(o.Name))
			.Select(o => new CodabixWriteNodeValueTuple(o, new CodabixNodeValue(ConvertValue(values[o.Name], CodabixType.GetUnderlyingType(o.ValueType?.TypeCode ?? CodabixTypeCode.String, false)), timestamp))).ToList());
		foreach (var argument in context.OutputArguments ?? Array.Empty<CodabixNodeArgument>())
		{
			if (values.TryGetValue(argument.Name, out var value))
				argument.Value = value;
		}
	}

	/// <summary>The schema (with its dot) a function is called with: SQL Server calls a scalar function only by its two-part name.</summary>
	private string FunctionSchema(DbConnection connection, string name)
	{
		if (serverType != SqlChannelServerType.MSSQL)
			return "";
		using var command = CreateCommand(connection, "SELECT ROUTINE_SCHEMA FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_TYPE = 'FUNCTION' AND ROUTINE_NAME = ");
		command.CommandText += AddParameter(command, name);
		return QuoteName((string)command.ExecuteScalar()!) + ".";
	}

	private string ParameterName(string name) => serverType is SqlChannelServerType.MSSQL or SqlChannelServerType.MySQL ? "@" + name : name;

	private static DbType ToDbType(CodabixType? type) => type?.TypeCode switch
	{
		CodabixTypeCode.Boolean => DbType.Boolean,
		CodabixTypeCode.Int16 or CodabixTypeCode.Int32 or CodabixTypeCode.SByte or CodabixTypeCode.Byte or CodabixTypeCode.UInt16 => DbType.Int32,
		CodabixTypeCode.Int64 or CodabixTypeCode.UInt32 or CodabixTypeCode.UInt64 => DbType.Int64,
		CodabixTypeCode.Single or CodabixTypeCode.Double => DbType.Double,
		CodabixTypeCode.DateTime => DbType.DateTime,
		_ => DbType.String,
	};

	/// <summary>The node value type of a database type name (of a parameter).</summary>
	private static CodabixType ToCodabixType(string? dataType)
	{
		dataType = dataType?.ToLowerInvariant() ?? "";
		if (dataType.Contains("int"))
			return CodabixType.GetType(dataType.Contains("big") ? CodabixTypeCode.Int64 : dataType.Contains("small") || dataType.Contains("tiny") ? CodabixTypeCode.Int16 : CodabixTypeCode.Int32);
		if (dataType.Contains("bool") || dataType == "bit")
			return CodabixType.GetType(CodabixTypeCode.Boolean);
		if (dataType.Contains("dec") || dataType.Contains("num") || dataType.Contains("float") || dataType.Contains("double") || dataType.Contains("real"))
			return CodabixType.GetType(CodabixTypeCode.Double);
		if (dataType.Contains("date") || dataType.Contains("time"))
			return CodabixType.GetType(CodabixTypeCode.DateTime);
		return CodabixType.GetType(CodabixTypeCode.String);
	}

	/// <summary>Browses the tables, the procedures, or the columns of a table, and adds nodes for those the channel does not have yet.</summary>
	private void RunOperation(DbConnection connection, ChannelOperation operation, (string?, string?) table, long? rowId)
	{
		switch (operation)
		{
			case ChannelOperation.BrowseTables:
			{
				var tables = new List<(string Name, string? Schema)>();
				foreach (DataRow row in connection.GetSchema("Tables").Rows)
				{
					string type = Convert.ToString(row[row.Table.Columns.Contains("TYPE") ? "TYPE" : "TABLE_TYPE"]) ?? "";
					string? schema = row.Table.Columns.Contains("TABLE_SCHEMA") ? row["TABLE_SCHEMA"] as string : row.Table.Columns.Contains("OWNER") ? row["OWNER"] as string : null;
					if (type.Contains("SYSTEM", StringComparison.OrdinalIgnoreCase) || type.Contains("VIEW", StringComparison.OrdinalIgnoreCase)
						|| schema is "information_schema" or "pg_catalog" or "sys" or "mysql" or "performance_schema"
						|| (serverType == SqlChannelServerType.MySQL && schema != connection.Database))
						continue;
					tables.Add(((string)row["TABLE_NAME"], serverType is SqlChannelServerType.MySQL or SqlChannelServerType.SQLite ? null : schema));
				}

				using (var nodeLock = entityService.LockWrite())
				{
					var added = new List<TableEntity>();
					foreach (var (name, schema) in tables)
					{
						if (entity.Tables.Any(t => t.Settings.TableName == name))
							continue;
						var item = entity.Tables.CreateItem(Guid.NewGuid());
						item.NodeName = name;
						entity.Tables.Add(item);
						added.Add(item);
					}
					entity.Tables.Save();
					for (int i = 0; i < added.Count; i++)
					{
						// a new table's settings entity is there once the table has its node
						var settingsNode = added[i].Settings.Binding.Node;
						nodeLock.WriteNodeValues(
							new CodabixWriteNodeValueTuple(settingsNode.Children.First(n => n.Name == nameof(TableSettings.TableName)), new CodabixNodeValue(added[i].Binding.Node.Name)),
							new CodabixWriteNodeValueTuple(settingsNode.Children.First(n => n.Name == nameof(TableSettings.SchemaName)), new CodabixNodeValue(tables.First(t => t.Name == added[i].Binding.Node.Name).Schema ?? "")));
						added[i].Settings.Load();
					}
					added.ForEach(ConnectTable);
				}
				break;
			}
			case ChannelOperation.Browse:
			{
				var columns = new List<(string Name, Type Type)>();
				using (var command = CreateCommand(connection, "SELECT * FROM " + QuoteTable((table.Item1!, table.Item2)) + " WHERE 1=0"))
				using (var reader = command.ExecuteReader())
				{
					for (int i = 0; i < reader.FieldCount; i++)
						columns.Add((reader.GetName(i), reader.GetFieldType(i)));
				}

				using (entityService.LockWrite())
				{
					var tableEntity = entity.Tables.FirstOrDefault(t => t.Binding.Node?.Identifier.Local == rowId);
					if (tableEntity == null)
						return;
					var added = new List<ColumnEntity>();
					foreach (var (name, type) in columns)
					{
						if (tableEntity.ColumnsSet.Any(c => c.Path == name))
							continue;
						var item = tableEntity.ColumnsSet.CreateItem();
						item.NodeName = name;
						item.NodeValueType = CodabixType.GetType(CodabixType.TryGetTypeCode(type, out var code) ? code : CodabixTypeCode.String, true);
						item.Path = name;
						tableEntity.ColumnsSet.Add(item);
						added.Add(item);
					}
					tableEntity.ColumnsSet.Save();
					if (subscriptions.TryGetValue(tableEntity, out var handlers))
						ConnectColumns(added, handlers.Item3, handlers.Item4);
				}
				break;
			}
			case ChannelOperation.BrowseProcedures:
			{
				string? query = serverType switch
				{
					SqlChannelServerType.MySQL => "SELECT r.ROUTINE_NAME, r.ROUTINE_TYPE, p.PARAMETER_NAME, p.PARAMETER_MODE, p.DATA_TYPE FROM information_schema.ROUTINES r LEFT JOIN information_schema.PARAMETERS p ON p.SPECIFIC_SCHEMA = r.ROUTINE_SCHEMA AND p.SPECIFIC_NAME = r.SPECIFIC_NAME WHERE r.ROUTINE_SCHEMA = DATABASE() ORDER BY r.ROUTINE_NAME, p.ORDINAL_POSITION",
					// a PostgreSQL function's return value is no parameter: it is added as the first OUT parameter without a name
					SqlChannelServerType.PostgreSQL => "SELECT r.routine_name, r.routine_type, p.parameter_name, p.parameter_mode, p.data_type FROM information_schema.routines r LEFT JOIN (SELECT specific_schema, specific_name, parameter_name, parameter_mode, data_type, ordinal_position FROM information_schema.parameters UNION ALL SELECT specific_schema, specific_name, NULL, 'OUT', data_type, 0 FROM information_schema.routines WHERE routine_type = 'FUNCTION') p ON p.specific_schema = r.specific_schema AND p.specific_name = r.specific_name WHERE r.routine_schema NOT IN ('pg_catalog', 'information_schema') ORDER BY r.routine_name, p.ordinal_position",
					SqlChannelServerType.MSSQL => "SELECT r.routine_name, r.routine_type, p.parameter_name, p.parameter_mode, p.data_type FROM information_schema.routines r LEFT JOIN information_schema.parameters p ON p.specific_schema = r.specific_schema AND p.specific_name = r.specific_name WHERE r.routine_schema NOT IN ('pg_catalog', 'information_schema', 'sys') ORDER BY r.routine_name, p.ordinal_position",
					SqlChannelServerType.Oracle => "SELECT o.OBJECT_NAME, o.OBJECT_TYPE, a.ARGUMENT_NAME, a.IN_OUT, a.DATA_TYPE FROM USER_OBJECTS o LEFT JOIN USER_ARGUMENTS a ON a.OBJECT_NAME = o.OBJECT_NAME AND a.PACKAGE_NAME IS NULL WHERE o.OBJECT_TYPE IN ('PROCEDURE', 'FUNCTION') ORDER BY o.OBJECT_NAME, a.POSITION",
					_ => null,
				};
				if (query == null)
					return;

				var routines = new List<(string Name, bool IsFunction, List<(string Name, string Mode, string? Type)> Parameters)>();
				using (var command = CreateCommand(connection, query))
				using (var reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						string name = reader.GetString(0);
						if (routines.Count == 0 || routines[^1].Name != name)
							routines.Add((name, reader.GetString(1).Equals("FUNCTION", StringComparison.OrdinalIgnoreCase), new()));
						string mode = reader.IsDBNull(3) ? "OUT" : reader.GetString(3);
						string? parameterName = reader.IsDBNull(2) ? (routines[^1].IsFunction && mode == "OUT" ? "ReturnValue" : null) : reader.GetString(2).TrimStart('@');
						if (parameterName != null)
							routines[^1].Parameters.Add((parameterName, mode, reader.IsDBNull(4) ? null : reader.GetString(4)));
					}
				}

				using (entityService.LockWrite())
				{
					var added = new List<ExchangeOperation>();
					foreach (var (name, isFunction, parameters) in routines)
					{
						ExchangeOperation item;
						if (isFunction)
						{
							if (entity.Functions.Any(f => f.Binding.Node?.Name == name))
								continue;
							item = entity.Functions.CreateItem();
							entity.Functions.Add((ReturningOperation)item);
						}
						else
						{
							if (entity.Procedures.Any(f => f.Binding.Node?.Name == name))
								continue;
							item = entity.Procedures.CreateItem();
							entity.Procedures.Add((VoidOperation)item);
						}
						item.NodeName = name;
						added.Add(item);
					}
					entity.Procedures.Save();
					entity.Functions.Save();
					foreach (var item in added)
					{
						// the parameters' collections are there once the operation has its node
						var parameters = routines.First(r => r.Name == item.Binding.Node.Name).Parameters;
						foreach (var (parameterName, mode, type) in parameters)
						{
							if (mode.Contains("IN", StringComparison.OrdinalIgnoreCase))
							{
								var input = item.In.CreateItem();
								input.NodeName = parameterName;
								input.NodeValueType = ToCodabixType(type);
								item.In.Add(input);
							}
							if (mode.Contains("OUT", StringComparison.OrdinalIgnoreCase))
							{
								var output = item.Out.CreateItem();
								output.NodeName = parameterName;
								output.NodeValueType = ToCodabixType(type);
								item.Out.Add(output);
							}
						}
						item.Save();
					}
					added.ForEach(ConnectOperation);
				}
				break;
			}
		}
	}
}

internal sealed partial class NodeCommandHost
{
	private sealed partial class TableSnapshot
	{
		public List<ColumnMapping> Columns { get => columns!; set => columns = value; }
	}

	private sealed partial class TableDefinition
	{
		public List<ColumnDescriptor> Columns { get => columns!; set => columns = value; }
	}
}
