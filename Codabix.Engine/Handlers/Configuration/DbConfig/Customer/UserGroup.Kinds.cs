namespace Codabix.Handlers.Configuration.DbConfig.Customer;

internal partial class UserGroup
{
    /// <summary>The access a user group gives to its nodes (the values of <see cref="Codabix.CodabixUserGroupAccessType"/>).</summary>
    public enum AccessTypeKind : long
    {
        NoAccess = Codabix.CodabixUserGroupAccessType.NoAccess,
        ReadOnlyAccess = Codabix.CodabixUserGroupAccessType.ReadOnlyAccess,
        ReadWriteAccess = Codabix.CodabixUserGroupAccessType.ReadWriteAccess,
    }
}
