/*
 * Batch response that adds one status-200 result per updated id.
 */
namespace Codabix.Web;

public class UpdateNodesResponse : WebBatchResponse<UpdateNodeResult>
{
    internal void AddNodeResult(string id)
    {
        AddTypedResult(new UpdateNodeResult(id));
    }
}
