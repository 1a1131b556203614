/*
 * Batch response collecting WriteNodeValueResult items, which AddValueResult appends one at a
 * time.
 */
namespace Codabix.Web;

public class WriteNodeValuesResponse : WebBatchResponse<WriteNodeValueResult>
{
    internal void AddValueResult(string id, CodabixNodeValueStatus status, object? clientRef)
    {
        AddTypedResult(new WriteNodeValueResult(id, status, clientRef));
    }
}
