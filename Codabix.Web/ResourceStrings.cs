using System;
using System.Security.Claims;

/// <summary>
/// The texts of Codabix.Web that its code looks up by number.
/// </summary>
internal static class ResourceStrings
{
    internal static string jb(int id) => id switch
    {
        // The claim types of the token's name and role claims (Authentication.TokenValidationParameters; the
        // token is issued with ClaimTypes.Name and ClaimTypes.Role in UserServiceController.Authenticate).
        2109075393 => ClaimTypes.Name,
        2109075200 => ClaimTypes.Role,
        // NodePathJsonConverter: the JSON token is not a string.
        2109072060 => "A node path must be a JSON string.",
        // NodeValueJsonConverter: the value is a JSON object.
        2109071572 => "Objects are not supported as node values.",
        // NodeValueJsonConverter: ends "Unknown node value property {name}".
        2109072150 => ". Allowed are value, valueType, timestamp and status.",
        // PathValueJsonConverter: the path is a JSON object.
        2109071777 => "Objects are not supported as node paths.",
        // QueryIdentifierJsonConverter: the JSON token is neither a number nor a string.
        2109072028 => "A node identifier must be a JSON number or string.",
        _ => throw new ArgumentOutOfRangeException(nameof(id), id, "Unknown resource string."),
    };
}
