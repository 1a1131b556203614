/*
 * Describes a read-only notification record for the configuration data layer. Each property pairs
 * a private backing field with a Metadata attribute that gives its column key, display name, field
 * kind and order. Every property, including the forwarded id, is marked CanWrite = false with an
 * ActionRestriction holding only null. The node and condition properties are select fields that
 * turn their stored ids into display text from the Node and Condition tables through SQL
 * expressions, with a separate form for MsSql.
 */
using System;
using Codabix.Handlers.Configuration;
using Codabix.Handlers.Configuration.DbConfig;

namespace Codabix.Handlers.Configuration.DbConfig.Customer;

[Datasource(
    nameof(Notification), "Notification", IsConfidential = false, CanCreateIndex = true)]
internal class Notification : BasicConfigObject
{
    private long _nodeId;
    private long _conditionId;
    private DateTime _creationTimestamp;
    private string? _header;
    private string _body = string.Empty;

    public Notification() { }

    /// <inheritdoc />
    [Metadata(
        DBKey = "id",
        ActionRestriction = new string?[] { null },
        DBType = "long",
        Name = "ID",
        Type = FieldKind.Id,
        CanWrite = false,
        Order = -10
    )]
    public override long? id
    {
        // Only forwards to base.id; the override is what carries the Metadata attribute above.
        get => base.id;
        set => base.id = value;
    }

    [Metadata(
        FieldName = "Node",
        DBKey = "nodeid",
        DBType = "long",
        Name = "Node",
        Type = FieldKind.Select,
        ActionRestriction = new string?[] { null },
        CanWrite = false,
        Order = 0,

        KeyTable = "Node",
        KeyDisplayExpression = $"'[' || \"uIndex\" || '] ' || COALESCE(\"uDisplayName\", \"uName\")",
        KeyDisplayExpressionMsSql = $"N'[' + CAST(\"uIndex\" AS NVARCHAR(20)) + N'] ' + COALESCE(\"uDisplayName\", \"uName\")",
        ParentKeyFieldName = "Parent"
    )]
    public long nodeId
    {
        // The display text comes from KeyDisplayExpression: with uIndex 5, a NULL uDisplayName and
        // uName Pump, COALESCE falls back to the name and the row shows as [5] Pump. The MsSql
        // form CASTs uIndex to NVARCHAR because + there does not join a number to text.
        get => _nodeId;
        set => _nodeId = value;
    }

    [Metadata(
        FieldName = "Condition",
        DBKey = "conditionid",
        DBType = "long",
        Name = "Condition",
        Type = FieldKind.Select,
        ActionRestriction = new string?[] { null },
        CanWrite = false,
        Order = 10,

        KeyTable = "Condition",
        KeyDisplayExpression = $"'[' || \"uIndex\" || '] ' || \"uName\"",
        KeyDisplayExpressionMsSql = $"N'[' + CAST(\"uIndex\" AS NVARCHAR(20)) + N'] ' + \"uName\"")]
    public long conditionId
    {
        get => _conditionId;
        set => _conditionId = value;
    }

    [Metadata(
        FieldName = "CreationTimestamp",
        DBKey = "creationtimestamp",
        DBType = "long",
        Name = "Creation Timestamp",
        Type = FieldKind.DateTime,
        CanWrite = false,
        ActionRestriction = new string?[] { null },
        Order = 15
        )]
    public DateTime creationTimestamp
    {
        // Declared with DBType long although the property holds a DateTime, so the stored value
        // and the CLR value have different types.
        get => _creationTimestamp;
        set => _creationTimestamp = value;
    }

    [Metadata(
        FieldName = "Header",
        DBKey = "header",
        Name = "Header",
        Type = FieldKind.String,
        ActionRestriction = new string?[] { null },
        CanWrite = false,
        Order = 20
        )]
    public string? header
    {
        get => _header;
        set => _header = value;
    }

    [Metadata(
        FieldName = "Body",
        DBKey = "body",
        Name = "Body",
        Type = FieldKind.String,
        ActionRestriction = new string?[] { null },
        CanWrite = false,
        Order = 30
        )]
    public string? body
    {
        get => _body;
        // The null-forgiving operator only silences the compiler. Assigning null still stores null
        // and replaces the string.Empty the field starts with.
        set => _body = value!;
    }
}
