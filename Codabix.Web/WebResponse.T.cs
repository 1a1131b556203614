/*
 * Typed response whose constructor marks success; Result reads the base object as T, so a value of
 * another type reads as null.
 */
using System.Text.Json.Serialization;

namespace Codabix.Web;

public abstract partial class WebResponse<T> : WebResponse where T : WebResult
{
    public WebResponse(T result) : base()
    {
        Status = WebResponseStatus.Success;
        Result = result;
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public new T? Result
    {
        get => base.Result as T;
        set => base.Result = value;
    }
}
