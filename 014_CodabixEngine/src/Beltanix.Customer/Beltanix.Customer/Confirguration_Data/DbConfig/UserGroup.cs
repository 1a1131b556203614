using System;
using Beltanix.Core.Configuration;
using Beltanix.Core.Configuration.Data;

namespace Beltanix.Handlers.Configuration.DbConfig.Customer;

[Datasource("Usergroup", nameof(UserGroup), IsConfidential = true)]
[Metadata(
    Name = "Actions",
    Type = FieldKind.Actions,
    ActionDefinitions = new[] { "Edit", "edit", "dialog", "Users", "users", "dialog", "Nodes", "nodes", "dialog" },
    ActionRestriction = new string?[] { null },
    DBKey = "actions",
    CanWrite = true,
    Order = 10000)]
internal partial class UserGroup : BasicConfigObject
{
    private string _name = string.Empty;
    private int _type;

    private long _accessType = 10L;

    private long[] _userIds = Array.Empty<long>();
    private long[] _nodeIds = Array.Empty<long>();

    public UserGroup() { }

    [Metadata(
        FieldName = "Name",
        DBKey = "name",
        Name = "Name",
        Type = FieldKind.String,
        StringMaxLength = 200,
        CanWrite = true,
        Order = 10,
        ActionRestriction = new string?[] { null, "edit" }
    )]
    public string Name
    {
        get => _name;
        set => _name = value;
    }

    [Metadata(
        FieldName = "Type")]
    public int Type
    {
        get => _type;
        set => _type = value;
    }

    [Metadata(
        FieldName = "AccessType",
        DBKey = "accessType",
        DBType = "int",
        Name = "Access Type",
        Type = FieldKind.Select,
        SelectEnumType = typeof(AccessTypeKind),
        CanWrite = true,
        Order = 20,
        ActionRestriction = new string?[] { null, "edit" }
    )]
    public long AccessType
    {
        get => _accessType;
        set => _accessType = value;
    }

    [Metadata(
        Type = FieldKind.RecordMultiReferenceKey,
        DBType = "long[]",
        DBKey = "users",
        Name = "",
        ActionRestriction = new[] { "users" },
        CanWrite = true,
        ReferenceKeyTable = "UserUserGroup",
        ReferencingFK = "UserGroupID",
        ReferencedPK = "UserID",
        KeyTable = "User",
        KeyDisplayExpression = "\"FirstName\" || ', ' || \"LastName\"",
        KeyDisplayExpressionMsSql = "\"FirstName\" + N', ' + \"LastName\"",
        Order = 30
    )]
    public long[] UserIDs
    {
        get => _userIds;
        set => _userIds = value;
    }

    [Metadata(
        Type = FieldKind.NodeMultiReferenceKey,
        DBType = "long[]",
        DBKey = "nodes",
        Name = "",
        ActionRestriction = new[] { "nodes" },
        CanWrite = true,
        Order = 0,
        ReferenceKeyTable = "NodeUserGroup",
        ReferencingFK = "UserGroupID",
        ReferencedPK = "NodeID",
        KeyTable = "Node",
        SelectEnumType = typeof(Node.NodeKind))]
    public long[] NodeIDs
    {
        get => _nodeIds;
        set => _nodeIds = value;
    }
}
