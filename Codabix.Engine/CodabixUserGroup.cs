using System.Collections.ObjectModel;
using Codabix;

/// <summary>
/// A user group as loaded by <see cref="UserService.GetUsers"/>: its users and the nodes assigned to it are filled in while loading.
/// </summary>
internal sealed class CodabixUserGroup : ICodabixUserGroup
{
    private readonly CodabixUserCollection users = new();
    private readonly List<CodabixNodeIdentifier> nodeIdentifiers = new();
    private readonly CodabixUserReadOnlyCollection readOnlyUsers;
    private readonly CodabixNodeIdentifierReadOnlyCollection readOnlyNodeIdentifiers;

    public CodabixUserGroup(long id, string name, CodabixUserGroupAccessType accessType)
    {
        Id = id;
        Name = name;
        AccessType = accessType;
        readOnlyUsers = new CodabixUserReadOnlyCollection(users);
        readOnlyNodeIdentifiers = new CodabixNodeIdentifierReadOnlyCollection(nodeIdentifiers);
    }

    public long Id { get; }

    public string Name { get; }

    public CodabixUserGroupAccessType AccessType { get; }

    /// <summary>The users of the group (filled in while loading).</summary>
    public Collection<ICodabixUser> Users => users;

    /// <summary>The nodes assigned to the group (filled in while loading).</summary>
    public List<CodabixNodeIdentifier> NodeIdentifiers => nodeIdentifiers;

    CodabixUserReadOnlyCollection ICodabixUserGroup.Users => readOnlyUsers;

    CodabixNodeIdentifierReadOnlyCollection ICodabixUserGroup.NodeIdentifiers => readOnlyNodeIdentifiers;

    public override bool Equals(object? obj) => obj is CodabixUserGroup other && other.Id == Id;

    public override int GetHashCode() => Id.GetHashCode();
}
