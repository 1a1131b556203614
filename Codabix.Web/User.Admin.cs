namespace Codabix.Web;

public partial class User
{
    private string type = UserRole.User;

    /// <summary>
    /// The administrator, who is no user of the user service (authenticated with the admin login name and password).
    /// </summary>
    public User()
    {
        type = UserRole.Admin;
        UserGroups = new List<UserGroup>();
    }

    /// <summary>
    /// The kind of user: <see cref="UserRole.Admin"/> or <see cref="UserRole.User"/>.
    /// </summary>
    public string Type => type;
}
