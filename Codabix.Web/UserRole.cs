/*
 * Role name constants holding the lowercase strings "user" and "admin".
 */
namespace Codabix.Web;

public static class UserRole
{
    public const string User = "user";
    public const string Admin = "admin";
}
