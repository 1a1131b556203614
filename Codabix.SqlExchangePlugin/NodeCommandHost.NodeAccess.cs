/*
 * Turns Codabix read, subscription and write calls on a folder node into ExecutionRequest values
 * handed to the host through AddExchangeOperationContext, and declares the small data types those
 * requests carry. Each reader and writer is bound to one folder node and its TableEntity. Before
 * building a request it reloads the entity's settings, so the table name, schema and SQL are read
 * from the entity at call time. Reads and writes return tasks backed by a TaskCompletionSource
 * whose completion callback travels inside the request. Such a task stays pending until something
 * processing the request invokes that callback. Subscription calls are fire-and-forget and return
 * nothing.
 */
using Codabix;
using Codabix.EntityModel;
using Codabix.SqlExchangePlugin;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

internal sealed partial class NodeCommandHost
{
	/// <summary>
	/// For each table entity, keeps two reader/writer pairs and two recursive collection-changed
	/// handlers together as one tuple.
	/// </summary>
	private readonly IDictionary<TableEntity, (SqlNodeReader, SqlNodeWriter, SqlNodeReader, SqlNodeWriter, NotifyCollectionChangedRecursiveEventHandler, NotifyCollectionChangedRecursiveEventHandler)> subscriptions;
	private readonly List<ExecutionRequest> pendingRequests;
	private readonly SemaphoreSlim requestSignal;

	/// <summary>
	/// isMultiRow is turned into RowMode.Multiple or RowMode.Single on every request this reader
	/// builds.
	/// </summary>
	private sealed class SqlNodeReader : CodabixNodeReader
	{
		private readonly NodeCommandHost server;
		private readonly ICodabixNode node;
		private readonly TableEntity settings;
		private readonly bool isMultiRow;

		public SqlNodeReader(NodeCommandHost server, ICodabixNode node, TableEntity settings, bool isMultiRow)
		{
			this.server = server;
			this.node = node;
			this.settings = settings;
			this.isMultiRow = isMultiRow;
		}

		/// <summary>
		/// An empty SchemaName becomes null, so the request sees one form for "no schema". Each
		/// node's Settings.Parent is cast to SqlChannelNodeSettings; ToList runs the cast inside
		/// this call, so a mismatched parent throws here.
		/// </summary>
		public override Task ReadValuesAsync(IReadOnlyList<ICodabixNode> nodes)
		{
			((CodabixEntity)settings.Settings).Load();
			string tableName = settings.Settings.TableName;
			string? schemaName = string.IsNullOrEmpty(settings.Settings.SchemaName) ? null : settings.Settings.SchemaName;
			string sql = settings.Settings.ReadSqlExpression;
			TaskCompletionSource tcs = new();
			server.AddExchangeOperationContext(new ExecutionRequest(ExecutionMode.ReadNodeValues)
			{
				NodeSettPairs = nodes.Select(x => new NodeValueRow(x, (SqlChannelNodeSettings)x.Settings.Parent!)).ToList(),
				FolderRootNodeIdentifier = node.Identifier.Local,
				FolderBasicIdentifiers = (tableName, schemaName),
				FolderSqlExpression = sql,
				FolderRowMode = isMultiRow ? RowMode.Multiple : RowMode.Single,
				CompletionActions = new() { tcs.SetResult }
			});
			// Completes only when the tcs.SetResult stored in CompletionActions is invoked.
			return tcs.Task;
		}

		/// <summary>
		/// Both lists are built from subscriptionDatas in the same order, so entry i of
		/// Subscriptions belongs to entry i of NodeSettPairs.
		/// </summary>
		public override void SubscriptionCreated(IEnumerable<ValueTuple<ICodabixNode, int?, bool>> subscriptionDatas)
		{
			((CodabixEntity)settings.Settings).Load();
			string tableName = settings.Settings.TableName;
			string? schemaName = string.IsNullOrEmpty(settings.Settings.SchemaName) ? null : settings.Settings.SchemaName;
			string sql = settings.Settings.ReadSqlExpression;
			List<ValueTuple<int?, bool>> subscriptions = subscriptionDatas.Select(x => (x.Item2, x.Item3)).ToList();
			server.AddExchangeOperationContext(new ExecutionRequest(ExecutionMode.ReadSubscriptionsCreated)
			{
				NodeSettPairs = subscriptionDatas.Select(x => new NodeValueRow(x.Item1, (SqlChannelNodeSettings)x.Item1.Settings.Parent!)).ToList(),
				FolderRootNodeIdentifier = node.Identifier.Local,
				FolderBasicIdentifiers = (tableName, schemaName),
				FolderSqlExpression = sql,
				FolderRowMode = isMultiRow ? RowMode.Multiple : RowMode.Single,
				Subscriptions = subscriptions
			});
		}

		/// <summary>
		/// Settings are not reloaded here; the request carries only the nodes, the folder
		/// identifier and the row mode, with no table names or SQL.
		/// </summary>
		public override void SubscriptionRemoved(IEnumerable<ICodabixNode> nodes)
		{
			server.AddExchangeOperationContext(new ExecutionRequest(ExecutionMode.ReadSubscriptionsRemoved)
			{
				NodeSettPairs = nodes.Select(x => new NodeValueRow(x, (SqlChannelNodeSettings)x.Settings.Parent!)).ToList(),
				FolderRootNodeIdentifier = node.Identifier.Local,
				FolderRowMode = isMultiRow ? RowMode.Multiple : RowMode.Single
			});
		}
	}

	/// <summary>
	/// A column name with its Codabix type, used as the element of TableDefinition.Columns.
	/// </summary>
	private readonly struct ColumnDescriptor
	{
		private readonly string columnName;
		private readonly CodabixType columnType;

		public ColumnDescriptor(string columnName, CodabixType columnType)
		{
			this.columnName = columnName;
			this.columnType = columnType;
		}
	}

	private sealed class SqlNodeWriter : CodabixNodeWriter
	{
		private readonly NodeCommandHost server;
		private readonly ICodabixNode node;
		private readonly TableEntity settings;
		private readonly bool isBatch;

		public SqlNodeWriter(NodeCommandHost server, ICodabixNode node, TableEntity settings, bool isBatch)
		{
			this.server = server;
			this.node = node;
			this.settings = settings;
			this.isBatch = isBatch;
		}

		/// <summary>
		/// Uses WriteSqlExpression rather than the read expression. The returned task yields the
		/// list that is passed to WriteCompletionAction, holding one nullable status per written
		/// tuple.
		/// </summary>
		public override Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(IReadOnlyList<CodabixWriteNodeValueTuple> tuples)
		{
			((CodabixEntity)settings.Settings).Load();
			string tableName = settings.Settings.TableName;
			string? schemaName = string.IsNullOrEmpty(settings.Settings.SchemaName) ? null : settings.Settings.SchemaName;
			string sql = settings.Settings.WriteSqlExpression;
			TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>> tcs = new();
			server.AddExchangeOperationContext(new ExecutionRequest(ExecutionMode.WriteNodeValues)
			{
				NodeSettPairs = tuples.Select(x => new NodeValueRow(x, (SqlChannelNodeSettings)x.Node.Settings.Parent!)).ToList(),
				FolderRootNodeIdentifier = node.Identifier.Local,
				FolderBasicIdentifiers = (tableName, schemaName),
				FolderSqlExpression = sql,
				FolderRowMode = isBatch ? RowMode.Multiple : RowMode.Single,
				WriteCompletionAction = tcs.SetResult
			});
			return tcs.Task;
		}
	}

	private sealed partial class TableSnapshot
	{
		private long startTicks;
		private long endTicks;
		private string? schemaName;
		private string? tableName;
		private string? readSql;
		private string? writeSql;
		private string? displayName;
		private List<ColumnMapping>? columns;
		private ColumnMapping? primaryColumn;

		/// <summary>
		/// Columns starts as an empty list rather than null.
		/// </summary>
		public TableSnapshot()
		{
			Columns = new List<ColumnMapping>();
		}
	}

	private sealed partial class TableDefinition
	{
		private readonly string name;
		private readonly string? alias;
		private List<ColumnDescriptor>? columns;

		/// <summary>
		/// alias is optional and defaults to null.
		/// </summary>
		public TableDefinition(string name, string? alias = null)
		{
			this.name = name;
			this.alias = alias;
			Columns = new List<ColumnDescriptor>();
		}
	}

	private partial struct ExecutionRequest
	{
		private readonly ExecutionMode requestType;
		private List<NodeValueRow>? values;
		private long requestId;
		private ValueTuple<string, string?> keyPair;
		private string? sqlText;
		private IReadOnlyList<ValueTuple<int?, bool>>? sortKeys;
		private object? payload;
		private int priority;
		private IReadOnlyList<CodabixNodeArgument>? arguments;

		/// <summary>
		/// Every field is explicitly reset to its default. The callers fill the remaining data
		/// through object initializers after this runs. Because this is a struct, each assignment
		/// or pass by value copies it.
		/// </summary>
		public ExecutionRequest(ExecutionMode requestType)
		{
			this.requestType = requestType;
			values = null;
			requestId = 0L;
			keyPair = default;
			sqlText = null;
			sortKeys = null;
			payload = null;
			priority = 0;
			arguments = null;
		}
	}

	private sealed class ColumnMapping
	{
		private readonly string name;
		private readonly bool isKey;
		private readonly bool isNullable;
		private readonly CodabixType type;

		public ColumnMapping(string name, CodabixType type, bool isKey, bool isNullable)
		{
			this.name = name;
			this.type = type;
			this.isKey = isKey;
			this.isNullable = isNullable;
		}
	}

	/// <summary>
	/// node, name, index and isDefault are fixed at construction. Only retries and isDirty can
	/// change afterwards.
	/// </summary>
	private sealed class NodeRecord
	{
		private readonly ICodabixNode node;
		private readonly string name;
		private readonly int index;
		private readonly bool isDefault;
		private int retries;
		private bool isDirty;

		public NodeRecord(ICodabixNode node, string name, int index, bool isDefault)
		{
			this.node = node;
			this.name = name;
			this.index = index;
			this.isDefault = isDefault;
		}
	}

	/// <summary>
	/// Serves as the value type of nodeValueCache, holding a current and a previous value together
	/// with an initialization flag.
	/// </summary>
	private sealed class CachedNodeValue
	{
		private bool isInitialized;
		private CodabixNodeValue current;
		private CodabixNodeValue previous;
	}

	private sealed partial class NodeValueRow
	{
		private ICodabixNode? node;
		private object? key;
		private CodabixNodeValue value;
		private CodabixNodeValue previousValue;
		private object? metadata;
	}
}
