/*
 * Typed view of a batch response: Result reads the base items cast to T, and a write copies the
 * given items into a list stored as WebResult.
 */
using System.Text.Json.Serialization;

namespace Codabix.Web;

public abstract partial class WebBatchResponse<T> : WebBatchResponse where T : WebResult
{
    public WebBatchResponse(IEnumerable<T> result)
    {
        Result = result;
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public new IEnumerable<T>? Result
    {
        get => base.Result?.Cast<T>();
        set => base.Result = value?.ToList().Cast<WebResult>();
    }

    internal void AddTypedResult(T result)
    {
        base.AddResult(result);
    }
}
