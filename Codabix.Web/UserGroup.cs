/*
 * Web-facing user group holding an Id and an access type, built from an ICodabixUserGroup or as a
 * placeholder with Id -1 and the zero access type.
 */
namespace Codabix.Web;

public class UserGroup
{
    public UserGroup(ICodabixUserGroup codabixUserGroup)
    {
        Id = codabixUserGroup.Id;
        AccessType = codabixUserGroup.AccessType;
    }

    public UserGroup()
    {
        Id = -1;
        AccessType = default;
    }

    public long Id { get; set; }

    public CodabixUserGroupAccessType AccessType { get; set; }
}
