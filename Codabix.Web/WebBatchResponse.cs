/*
 * Batch response keeping its WebResult items in a private list, which AddResult creates on first
 * use.
 */
using System.Text.Json.Serialization;

namespace Codabix.Web;

public abstract partial class WebBatchResponse : WebResponse
{
    private List<WebResult>? results;

    public WebBatchResponse(IEnumerable<WebResult> result)
    {
        Result = result;
    }

    public WebBatchResponse(List<WebResult> result)
    {
        results = result;
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public new IEnumerable<WebResult>? Result
    {
        get
        {
            // A value set through the base WebResponse.Result takes precedence over the private
            // list, and one that is not an IEnumerable<WebResult> reads as null.
            if(base.Result != null)
            {
                return base.Result as IEnumerable<WebResult>;
            }

            return results;
        }
        set
        {
            results = value?.ToList();
        }
    }

    internal IEnumerable<object>? ResultObjects
    {
        get => Result?.Select(a => a.InternalDerived.Result);
    }

    /// <summary>
    /// Counts only the private list, not a value held in the base Result, and returns zero when no
    /// list exists.
    /// </summary>
    internal int ResultCount()
    {
        return results?.Count ?? 0;
    }

    internal void AddResult(WebResult result)
    {
        results ??= new List<WebResult>();

        results.Add(result);
    }
}
