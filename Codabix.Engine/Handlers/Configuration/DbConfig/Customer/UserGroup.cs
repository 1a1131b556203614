/*
 * Describes a confidential user group with a name, a type, an access type and two membership
 * lists. User ids are held through the User_UserGroup join table and node ids through
 * Node_UserGroup. The class-level ActionDefinitions, read in groups of three, offer Edit, Users
 * and Nodes dialogs. Their keys match the restrictions on the name and access type fields and on
 * UserIDs and NodeIDs.
 */
using System;
using Codabix.Handlers.Configuration;
using Codabix.Handlers.Configuration.DbConfig;

namespace Codabix.Handlers.Configuration.DbConfig.Customer;

[Datasource("UserGroup", nameof(UserGroup), IsConfidential = true)]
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

    // New groups start with access type 10, whose choices come from AccessTypeKind. The property
    // is long while its DBType is int.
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
        // Its Metadata sets only FieldName, with no DBKey, kind or order.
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
        ReferenceKeyTable = "User_UserGroup",
        ReferencingFK = "UserGroup",
        ReferencedPK = "User",
        KeyTable = "User",
        KeyDisplayExpression = "\"uFirstName\" || ', ' || \"uLastName\"",
        KeyDisplayExpressionMsSql = "\"uFirstName\" + N', ' + \"uLastName\"",
        Order = 30
    )]
    public long[] UserIDs
    {
        // Users show as last name after first name and a comma: uFirstName Max and uLastName
        // Muster display as Max, Muster. The MsSql form joins with + and an N'' literal instead of
        // ||.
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
        ReferenceKeyTable = "Node_UserGroup",
        ReferencingFK = "UserGroup",
        ReferencedPK = "Node",
        KeyTable = "Node",
        SelectEnumType = typeof(Node.NodeKind))]
    public long[] NodeIDs
    {
        get => _nodeIds;
        set => _nodeIds = value;
    }
}
