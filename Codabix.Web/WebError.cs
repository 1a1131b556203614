/*
 * Error payload with a title, a status code and a detail, plus either nested errors or named
 * parameters depending on the constructor. A null Parameters or Errors value is left out of the
 * serialized JSON.
 */
using System.Text.Json.Serialization;

namespace Codabix.Web;

public class WebError : WebBaseResult
{
    private int _status;
    private string _title;
    private string _detail;
    private IDictionary<string, object>? _parameters;
    private IEnumerable<WebError>? _errors;

    /// <summary>
    /// Leaves Parameters null, so this error serializes without a parameters field.
    /// </summary>
    public WebError(string title, int status, string detail, IEnumerable<WebError>? errors)
    {
        Title = title;
        Status = status;
        Detail = detail;
        Errors = errors;
    }

    /// <summary>
    /// Always creates Parameters, even when no pairs are passed, and leaves Errors null; a repeated
    /// name makes Dictionary.Add throw ArgumentException.
    /// </summary>
    public WebError(string title, int status, string detail, params (string name, object value)[] parameters)
    {
        Title = title;
        Status = status;
        Detail = detail;

        Parameters = new Dictionary<string, object>();

        foreach ((string name, object value) in parameters)
        {
            Parameters.Add(name, value);
        }
    }

    public int Status
    {
        get => _status;
        set => _status = value;
    }

    public string Title
    {
        get => _title;
        set => _title = value;
    }

    public string Detail
    {
        get => _detail;
        set => _detail = value;
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IDictionary<string, object>? Parameters
    {
        get => _parameters;
        set => _parameters = value;
    }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public IEnumerable<WebError>? Errors
    {
        get => _errors;
        set => _errors = value;
    }
}
