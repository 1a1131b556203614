/*
 * Web-facing copy of a Codabix user: the constructor copies the identity and login fields and
 * wraps each of the user's groups in a new UserGroup.
 */
namespace Codabix.Web;

public partial class User
{
    public User(ICodabixUser codabixUser)
    {
        Id = codabixUser.Id;
        LoginEmail = codabixUser.LoginEmail;
        LoginPhoneNumber = codabixUser.LoginPhoneNumber;
        LoginName = codabixUser.LoginName;
        UserGroups = new List<UserGroup>();

        foreach(var userGroup in codabixUser.UserGroups)
        {
            UserGroups.Add(new UserGroup(userGroup));
        }
    }

    public long? Id { get; set; }

    public string LoginEmail { get; set; } = null!;

    public string LoginName { get; set; } = null!;

    public string LoginPhoneNumber { get; set; } = null!;

    /// <summary>
    /// The constructor never assigns Token, so it stays null until it is set elsewhere.
    /// </summary>
    public string Token { get; set; } = null!;

    public List<UserGroup> UserGroups { get; set; }
}
