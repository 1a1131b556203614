/*
 * Builds and runs a query for one project's configuration objects and returns each row as JSON,
 * reads incoming messages from the message channel, and tears down backup-upload state.
 * QueryConfigObjectsAsync assembles SQL text from string-table fragments and its arguments,
 * executes it on the given connection, and materializes each row through the project's read
 * object. It then lets that object add external data for all rows in one batch before building the
 * JSON under an optional node read lock. ReceiveMessageAsync and DisposeCachesAsync share the
 * isUploadingBackup flag, which raises the read cap and gates the whole teardown.
 */
using Newtonsoft.Json.Linq;
using System.Data;
using System.Data.Common;
using System.Net.WebSockets;
using Codabix.Common;

namespace Codabix.Handlers.Configuration;

public partial class ConfigurationHandler
{
	async Task<JArray> QueryConfigObjectsAsync(ProjectContext project, string context, long? limit, long? skip, string tableName,
		DbConnection connection, string baseUri)
	{
		var result = new JArray();
		var construct = project.GetObjectToReadValuesFromDatabase();
		// When the object type derives from BasicConfigObject, the query takes a different column
		// fragment, each row's id is stored, and the batch load of external data runs.
		var basicConfigObject = typeof(DbConfig.BasicConfigObject).IsAssignableFrom(project.GetObjectToReadValuesFromDatabase().GetObjectType());
		// read from db
		var list = new List<DbConfig.IAttributedConfigObject>();
		var queriedTracegeQueue = construct.GetColumnList(StringTable.GetString2(-1202330342), context);
		if (project.GetName() == StringTable.GetString2(-1202368656))
		{
			// Only for the listing context of this one project is "id" added to the column list,
			// with a comma only if the list is non-empty: "a, b" becomes "a, b, id", and ""
			// becomes "id".
			if (context == "listing")
			{
				if (queriedTracegeQueue.Length > 0)
					queriedTracegeQueue = queriedTracegeQueue + ", ";
				queriedTracegeQueue = queriedTracegeQueue + "id";
			}
		}

		// Pagination follows IsReadOnly, and its fragment depends on the dialect: one text for
		// MSSQL connections, another for all others.
		var withPagination = project.GetObjectToReadValuesFromDatabase().GetInfo().IsReadOnly;

		var sql = StringTable.GetString2(-1202363340)
			+ (basicConfigObject ? StringTable.GetString2(-1202330223) : StringTable.GetString2(-1202330114))
			+ StringTable.GetString2(-1202386104)
			+ (queriedTracegeQueue.Length > 0 ? ", " + queriedTracegeQueue : string.Empty)
			+ StringTable.GetString2(-1202330210)
			+ Codabix.Common.Database.QuoteIdentifier(construct.GetTableName(), Codabix.Common.Database.IdentifierQuoteChar.Default)
			+ StringTable.GetString2(-1202330195)
			+ construct.GetInfo().ReadCondition
			+ StringTable.GetString2(-1202330183)
			+ (limit.HasValue ? StringTable.GetString2(-1202330029) : StringTable.GetString2(-1202330041))
			+ StringTable.GetString2(-1202330008)
			+ (skip.HasValue
				? StringTable.GetString2(-1202329996) + Codabix.Common.Database.QuoteIdentifier(tableName, Codabix.Common.Database.IdentifierQuoteChar.Default) + StringTable.GetString2(-1202329986)
				: StringTable.GetString2(-1202330041));
		if (construct.KeepsDeletedRecords())
		{
			sql += StringTable.GetString2(-1202330094);
		}
		if (project.GetObjectToReadValuesFromDatabase().GetChangeCondition() != null)
		{
			sql = sql + StringTable.GetString2(-1202378867) + project.GetObjectToReadValuesFromDatabase().GetChangeCondition() + StringTable.GetString2(-1202362673);
		}
		if (typeof(DbConfig.Customer.Node).IsAssignableFrom(project.GetObjectToReadValuesFromDatabase().GetObjectType()) && !limit.HasValue)
		{
			if (context == StringTable.GetString2(-1202369103) ||
				context == StringTable.GetString2(-1202368348) ||
				context == StringTable.GetString2(-1202365285))
				sql += StringTable.GetString2(-1202330060);
			else
				sql += StringTable.GetString2(-1202329900);
		}
		if (project.GetObjectToReadValuesFromDatabase().GetInfo().IsReadOnly)
		{
			if (basicConfigObject)
				sql += StringTable.GetString2(-1202329865);
		}
		else
		{
			if (basicConfigObject)
				sql += StringTable.GetString2(-1202329964);
		}
		if (withPagination)
		{
			sql += !connection.IsMSSQL() ? StringTable.GetString2(-1202329764) : StringTable.GetString2(-1202329938);
		}
		sql += StringTable.GetString2(-1202387251);

		using (var dbcmd = connection.CreateCommand())
		{
			dbcmd.CommandText = sql;
			// Parameters are added exactly when the matching fragments above were chosen through
			// limit.HasValue and skip.HasValue, so the SQL and its bindings stay in step.
			if (limit != null) dbcmd.AddParameterExt("@p0", limit.Value);
			if (skip != null) dbcmd.AddParameterExt("@p1", skip.Value);
			using (var reader = dbcmd.ExecuteReader())
			{
				while (reader.Read())
				{
					var value = construct.CreateObject();
					construct.ReadRow(value, reader, context);

					if (basicConfigObject)
					{
						// This needs an "id" column in the result set, so the column fragment
						// chosen through basicConfigObject must supply it.
						var id = reader.GetInt64("id");
						((DbConfig.BasicConfigObject)value).ID = id; // store to allow creation  of valid context menu context
					}

					list.Add(value);
				}
			}
		}
		// load external data
		if (basicConfigObject)
		{
			var objects = new List<DbConfig.BasicConfigObject>(list.Count);
			for (var i = 0; i < list.Count; i++)
				objects.Add((DbConfig.BasicConfigObject)list[i]);
			// This batch overload runs once for all rows and finishes before any JSON is built.
			construct.AppendValueToConfig(connection, objects, context);
		}
		ICodabixNodeSession session = null;
		// For other projects session stays null, and a using block over null disposes nothing.
		if (project.GetName() == StringTable.GetString2(-1202368560))
		{
			session = await this.nodeManager.AcquireLockAsync(CodabixNodeLockMode.Read, default(CodabixNodeLockAccessLevel));
		}
		// build
		using (session)
		{
			for (var i = 0; i < list.Count; i++)
			{
				var json = new Newtonsoft.Json.Linq.JObject();
				construct.AppendValueToConfig(this.nodeManager, list[i], json, context, baseUri);
				result.Add(json);
			}
		}
		return result;
	}

	async Task<PayloadBuffer?> ReceiveMessageAsync(CancellationToken cancellationToken)
	{
		try
		{
			// While a backup upload is in progress, the first argument is 100 times larger.
			return await this.messageChannel.ReadHeaderAsync(this.isUploadingBackup ? 104857600 : 1048576, cancellationToken);
		}
		catch (WebSocketException wsex)
		{
			// A dropped socket surfaces as cancellation, and the WebSocketException is kept as the
			// inner exception.
			throw new OperationCanceledException(new OperationCanceledException().Message, wsex); // terminated socket connection
		}
	}

	async Task DisposeCachesAsync()
	{
		if (this.isUploadingBackup)
		{
			// Each pending dispatcher runs its last cycle in turn, and each is awaited before the
			// next. The finally block disposes the enumerator even if a cycle throws.
			var enumerator = this.pendingRequests.Values.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					var dispatcher = enumerator.Current;
					await dispatcher.RunLastCycleAsync(this.LockRootNodeAsync);
				}
			}
			finally
			{
				enumerator.Dispose();
			}

			// Requests are cleared only after every last cycle has completed.
			this.pendingRequests.Clear();

			if (this.backupUploadStream is not null)
			{
				await this.backupUploadStream.DisposeAsync();
				this.backupUploadStream = null;
			}

			// Resetting the flag after the stream is disposed returns later reads to the smaller
			// cap.
			this.isUploadingBackup = false;
			this.cachedKeys = null;
		}
	}
}
