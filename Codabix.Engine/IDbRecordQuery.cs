using System.Collections.Generic;
using System.Data.Common;
using System.Threading.Tasks;

internal interface IDbRecordQuery
{
    Task<IList<BoundParameter>> GetNodeHistoryStatsAsync(DbConnection connection, string databaseName, long? monthsOffset);
}
