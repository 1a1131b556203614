using System.Text.Json.Serialization;

namespace Codabix.Web;

public abstract partial class WebResponse : IWebResponse
{
    /// <summary>
    /// Initializes a WebResponse object a status of <see cref="WebResponseStatus.Error"/>.
    /// </summary>
    /// <param name="error">The error.</param>
    public WebResponse(WebError error)
    {
        Status = WebResponseStatus.Error;
        Error = error;
    }

    private WebResponseStatus responseStatus;
    private WebError? error;
    private object? result;

    /// <summary>
    /// The status of the request.
    /// </summary>
    public WebResponseStatus Status
    {
        get => responseStatus;
        set => responseStatus = value;
    }

    /// <summary>
    /// The error if the request fails.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public WebError? Error
    {
        get => error;
        set => error = value;
    }

    /// <summary>
    /// The result of the request.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public object? Result
    {
        get => result;
        set => result = value;
    }
}
