using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading.Tasks;
using Codabix.Common;

// The configuration objects (DbConfig) describe their fields in three vocabularies that mean the same things:
//   User/UserGroup/Script/Notification: FieldName, DBKey, Name, Type, DBType, CanWrite, ActionRestriction, KeyTable, ...
//   Node:                               Key, Caption, Kind, DataType, IsEditable, Views, Join*, ChoicesProvider
//   BasicConfigObject/HistoryValue:     Name (the key), FriendlyName, FriendlyType, DataType, Options, DisplayWidth
// Each name below sets the one value it shares with the others; the readers (ConfigRecordLoader) use the getters.
internal sealed partial class MetadataAttribute
{
    private string key;
    private string fieldName;
    private string dataType;
    private bool canWrite;
    private bool canWriteGiven;
    private string?[] views;
    private string[] actionDefinitions;
    private System.Type selectEnumType;
    private string joinTable;
    private string joinSourceColumn;
    private string joinTargetColumn;
    private string keyTable;
    private string keyDisplayExpression;
    private string keyDisplayExpressionMsSql;
    private string parentKeyFieldName;

    /// <summary>The display name of the field (the key, when no key and no caption is given).</summary>
    public string Name
    {
        get => displayName ?? name;
        set => name = value;
    }

    public string Caption
    {
        get => Name;
        set => displayName = value;
    }

    public string FriendlyName
    {
        get => Name;
        set => displayName = value;
    }

    /// <summary>The JSON key of the field in the configuration protocol.</summary>
    public string Key
    {
        get => key;
        set => key = value;
    }

    public string DBKey
    {
        get => key;
        set => key = value;
    }

    /// <summary>The key under which the field is read and written (the key, else the name).</summary>
    public string PropertyName => key ?? name;

    /// <summary>The database column of the field (without the schema's "u" prefix, see DatasourceAttribute.GetColumnName).</summary>
    public string FieldName
    {
        get => fieldName;
        set => fieldName = value;
    }

    public FieldKind Type
    {
        get => kind;
        set => kind = value;
    }

    public FieldKind Kind
    {
        get => kind;
        set => kind = value;
    }

    public FieldKind FriendlyType
    {
        get => kind;
        set => kind = value;
    }

    public FieldKind ValueFlags
    {
        get => kind;
        set => kind = value;
    }

    /// <summary>The value type name ("string", "int", "long", "double", "long[]").</summary>
    public string DataType
    {
        get => dataType;
        set => dataType = value;
    }

    public string DBType
    {
        get => dataType;
        set => dataType = value;
    }

    public bool CanWrite
    {
        get => canWrite;
        set
        {
            canWrite = value;
            canWriteGiven = true;
        }
    }

    public bool IsEditable
    {
        get => CanWrite;
        set => CanWrite = value;
    }

    /// <summary>Whether the field says whether it can be written (a field that does not is an input, like a drag and drop mode).</summary>
    public bool IsCanWriteGiven => canWriteGiven;

    public int Order
    {
        get => order;
        set => order = value;
    }

    /// <summary>The actions (views) in which the field appears; null entries stand for the plain list. Null: every action.</summary>
    public string?[] ActionRestriction
    {
        get => views;
        set => views = value;
    }

    public string?[] Views
    {
        get => views;
        set => views = value;
    }

    /// <summary>The value filters of a virtual property (kept for the callers; the views of a virtual property are not restricted).</summary>
    public string[] Filter { get; set; }

    /// <summary>For an action column: triples of caption, action name and the way the client opens it.</summary>
    public string[] ActionDefinitions
    {
        get => actionDefinitions;
        set => actionDefinitions = value;
    }

    public int StringMaxLength
    {
        get => maxLength;
        set => maxLength = value;
    }

    public bool Required
    {
        get => required;
        set => required = value;
    }

    public string Description
    {
        get => tooltip;
        set => tooltip = value;
    }

    public string DefaultValue
    {
        get => defaultText;
        set => defaultText = value;
    }

    public string ConfigurationGroup
    {
        get => group;
        set => group = value;
    }

    public string[] Options
    {
        get => allowedValues;
        set => allowedValues = value;
    }

    public string[] FilterOperators
    {
        get => aliases;
        set => aliases = value;
    }

    public bool IsPrimaryKey { get; set; }

    public int DisplayWidth { get; set; }

    public bool ExcludeFromConfigChange { get; set; }

    /// <summary>An enum whose members are the choices of a select field.</summary>
    public System.Type SelectEnumType
    {
        get => selectEnumType;
        set => selectEnumType = value;
    }

    /// <summary>A type with a parameterless constructor implementing IDbRecordQuery that lists the choices of the field.</summary>
    public System.Type ChoicesProvider
    {
        get => converterType;
        set => converterType = value;
    }

    public System.Type ResolverType => converterType;

    /// <summary>Lists the choices of the field.</summary>
    public IDbRecordQuery OptionsFunc
    {
        get => query;
        set => query = value;
    }

    public IDbRecordQuery ResolverObject =>
        query ?? (selectEnumType != null && keyTable == null ? new EnumChoices(selectEnumType) : null);

    // A field that holds ids of other records, stored in a link table (link table, column of this record, column of the other).
    public string ReferenceKeyTable
    {
        get => joinTable;
        set => joinTable = value;
    }

    public string JoinTable
    {
        get => joinTable;
        set => joinTable = value;
    }

    public string ReferencingFK
    {
        get => joinSourceColumn;
        set => joinSourceColumn = value;
    }

    public string JoinSourceColumn
    {
        get => joinSourceColumn;
        set => joinSourceColumn = value;
    }

    public string ReferencedPK
    {
        get => joinTargetColumn;
        set => joinTargetColumn = value;
    }

    public string JoinTargetColumn
    {
        get => joinTargetColumn;
        set => joinTargetColumn = value;
    }

    // The table whose records are the choices of the field, and the SQL expression that names them.
    public string KeyTable
    {
        get => keyTable;
        set => keyTable = value;
    }

    public string JoinTargetDatasource
    {
        get => keyTable;
        set => keyTable = value;
    }

    public string KeyDisplayExpression
    {
        get => keyDisplayExpression;
        set => keyDisplayExpression = value;
    }

    public string JoinNameColumn
    {
        get => keyDisplayExpression;
        set => keyDisplayExpression = value;
    }

    public string KeyDisplayExpressionMsSql
    {
        get => keyDisplayExpressionMsSql;
        set => keyDisplayExpressionMsSql = value;
    }

    /// <summary>The column of the choice table that holds the parent of a choice (the choices form a tree).</summary>
    public string ParentKeyFieldName
    {
        get => parentKeyFieldName;
        set => parentKeyFieldName = value;
    }

    /// <summary>The table that holds the choices of the field (when the field says how to name them).</summary>
    public string RelationModuleTable => keyTable == null || keyDisplayExpression == null ? null : DatasourceAttribute.GetTableName(keyTable);

    /// <summary>The SQL expression of the parent of a choice (read as the third column), or null.</summary>
    public string RelationModuleCondition =>
        parentKeyFieldName == null ? null : Database.QuoteIdentifier(DatasourceAttribute.GetColumnName(parentKeyFieldName), Database.IdentifierQuoteChar.Default);

    /// <summary>The SQL expression that names a choice, in the dialect of the connection.</summary>
    public string GetDatabaseNameboxCode(DbConnection connection) =>
        connection.IsMSSQL() && keyDisplayExpressionMsSql != null ? keyDisplayExpressionMsSql : keyDisplayExpression;

    /// <summary>A parent field is not listed when the records are read below a known parent.</summary>
    public bool SkipWithParent => kind == FieldKind.Parent;

    /// <summary>Whether the value is a single JSON value (not an array or an action list).</summary>
    public bool Primitive =>
        kind != FieldKind.Actions && !(dataType?.EndsWith("[]", StringComparison.Ordinal) ?? false);

    /// <summary>Whether the field belongs to the given action (view); <paramref name="anyAction"/> answers for fields without views.</summary>
    public bool MetaColumnAppliedTo(string action, string accessorName, bool anyAction)
    {
        if (views == null)
            return anyAction;

        return Array.IndexOf(views, action) >= 0;
    }

    /// <summary>The choices of a select field whose values are the members of an enum.</summary>
    private sealed class EnumChoices : IDbRecordQuery
    {
        private readonly System.Type enumType;

        public EnumChoices(System.Type enumType)
        {
            this.enumType = enumType;
        }

        public Task<IList<BoundParameter>> GetChoicesAsync(DbConnection connection, string action, long? recordId)
        {
            IList<BoundParameter> result = Enum.GetValues(enumType).Cast<object>()
                .Select(v => new BoundParameter(Convert.ToInt64(v), Enum.GetName(enumType, v)))
                .ToList();
            return Task.FromResult(result);
        }
    }
}
