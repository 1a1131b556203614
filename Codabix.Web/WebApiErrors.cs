namespace Codabix.Web;

/// <summary>
/// The titles and messages of the errors the service controllers report.
/// </summary>
public static class ErrorMessage
{
    public const string BadRequest = "Bad Request";
    public const string InvalidArgument = "Invalid Argument";
    public const string PartialSucess = "Partial Success";
    public const string NotAuthorized = "Forbidden - you have no access for this node.";
    public const string ResultNotFound = "The node was not found.";
}

/// <summary>
/// The user has no access to the node (403).
/// </summary>
public class UnauthorizedWebApiError : WebError
{
    public UnauthorizedWebApiError(string detail, params (string name, object value)[] parameters)
        : base("Forbidden", 403, detail, parameters)
    {
    }
}

/// <summary>
/// The node (or another requested item) does not exist (404).
/// </summary>
public class NotFoundWebApiError : WebError
{
    public NotFoundWebApiError(string detail, params (string name, object value)[] parameters)
        : base("Not Found", 404, detail, parameters)
    {
    }
}
