using Codabix.Core.Types;
using System;

namespace Codabix.Web;

public class ReadNodesValueHistoryResponse : WebBatchResponse<ReadNodeValueHistoryResult>
{
    public DateTime? NextStart { get; set; }
    public DateTime? End { get; set; }
}
