using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

/// <summary>The choices of a field given by a function (connection, action, record id).</summary>
internal sealed class ConnectionQueryWrapper : IDbRecordQuery
{
    private readonly Func<DbConnection, string, long?, Task<IList<BoundParameter>>> query;

    public ConnectionQueryWrapper(Func<DbConnection, string, long?, Task<IList<BoundParameter>>> query)
    {
        this.query = query;
    }

    public Task<IList<BoundParameter>> GetNodeHistoryStatsAsync(DbConnection connection, string databaseName, long? monthsOffset)
        => this.query(connection, databaseName, monthsOffset);
}

/// <summary>
/// The keys of the native node fields that a node with an attached configuration (a plugin's configuration of the node)
/// does not show: its plugin manages them.
/// </summary>
internal static class CodabixDbConfigurationNodeColumn
{
    public const string Batch = "path";

    public const string CallbackFunction = "valueType";

    public const string DynamicFileStream = "historyoptions";

    public const string FileStreamContext = "historyinterval";
}
