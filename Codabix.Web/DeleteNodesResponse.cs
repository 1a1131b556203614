/*
 * Batch response whose AddResult wraps each Id in a DeleteNodeResult.
 */
namespace Codabix.Web
{
    public class DeleteNodesResponse : WebBatchResponse<DeleteNodeResult>
    {
        internal void AddResult(string id)
        {
            AddTypedResult(new DeleteNodeResult(id));
        }
    }
}
