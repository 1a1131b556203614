/*
 * Fetches bound-parameter choices over a connection for an action and an optional record id.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

internal interface IDbRecordQuery
{
    Task<IList<BoundParameter>> GetChoicesAsync(DbConnection connection, string action, long? recordId);
}
