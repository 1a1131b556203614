/*
 * Batch history results with optional NextStart and End timestamps.
 */
using System;

namespace Codabix.Web;

public partial class ReadNodesValueHistoryResponse : WebBatchResponse<ReadNodeValueHistoryResult>
{
    public DateTime? NextStart { get; set; }
    public DateTime? End { get; set; }
}
