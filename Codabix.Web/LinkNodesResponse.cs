/*
 * A batch response that adds one LinkNodeResult for each id through the base AddTypedResult.
 */
namespace Codabix.Web;

public class LinkNodesResponse : WebBatchResponse<LinkNodeResult>
{
    internal void AddResult(string id)
    {
        AddTypedResult(new(id));
    }
}
