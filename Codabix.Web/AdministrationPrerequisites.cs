using Microsoft.AspNetCore.WebUtilities;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace Codabix.Web;

/// <summary>
/// What marks the administrator: the value of <see cref="AuthenticateModel.AdminPrerequisite"/> for the admin login,
/// and the name and role claims of the admin's token (the role the REST plugin requires with [Authorize(Roles = "admin")]).
/// </summary>
public static class AdministrationPrerequisites
{
    public const string True = UserRole.Admin;
}

/// <summary>
/// Texts shown to the user.
/// </summary>
internal static class LocalizedResources
{
    public const string InvalidUserNamePasswordCombinationMessage = "Invalid user name or password.";
}

internal static class HttpContextProblemExtensions
{
    /// <summary>
    /// Creates a result with a problem details body (RFC 7807) of the given HTTP status code.
    /// </summary>
    public static ObjectResult CreateProblemResult(this HttpContext? context, string statusCode, string detail, IDictionary<string, object?>? extensions)
    {
        int status = int.Parse(statusCode, System.Globalization.CultureInfo.InvariantCulture);
        var problemDetails = new ProblemDetails
        {
            Status = status,
            Title = ReasonPhrases.GetReasonPhrase(status),
            Detail = detail,
        };

        if (extensions != null)
        {
            foreach (var extension in extensions)
                problemDetails.Extensions.Add(extension);
        }

        if (context != null)
            problemDetails.Extensions.Add("traceId", context.TraceIdentifier);

        return new ObjectResult(problemDetails) { StatusCode = status };
    }
}
