/*
 * History response that adds optional NextStart and End timestamps to the result.
 */
using System;

namespace Codabix.Web;

public partial class ReadNodeValueHistoryResponse : WebResponse<ReadNodeValueHistoryResult>
{
    public DateTime? NextStart { get; set; }
    public DateTime? End { get; set; }
}
