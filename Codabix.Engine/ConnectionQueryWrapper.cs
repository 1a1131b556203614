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

    public Task<IList<BoundParameter>> GetChoicesAsync(DbConnection connection, string action, long? recordId)
        => this.query(connection, action, recordId);
}

/// <summary>
/// The keys of the native node fields that a node with an attached configuration (a plugin's configuration of the node)
/// does not show: its plugin manages them.
/// </summary>
internal static class CodabixDbConfigurationNodeColumn
{
    public const string Path = "path";

    public const string ValueType = "valueType";

    public const string HistoryOptions = "historyoptions";

    public const string HistoryInterval = "historyinterval";
}
