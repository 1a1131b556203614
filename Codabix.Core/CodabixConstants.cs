namespace Codabix;

/// <summary>
/// Constants shared by the Codabix assemblies. Partial: each area adds the constants it needs in its own file.
/// </summary>
public static partial class CodabixConstants
{
    /// <summary>
    /// The role (and the name) of the administrator in the claims of a web token (Codabix.Web; the REST plugin
    /// requires it with [Authorize(Roles = "admin")]).
    /// </summary>
    public const string Admin = "admin";

    /// <summary>
    /// The root of the node alias paths (the Excel channel's sheets attach to it).
    /// </summary>
    public const string ALIAS_ROOT_PATH = "/";
}
