using System;

namespace Beltanix.Web;

public class ReadNodeValueHistoryResponse : WebResponse<ReadNodeValueHistoryResult>
{
    public DateTime? NextStart { get; set; }
    public DateTime? End { get; set; }
}
