using System.Collections;
using System.Data.Common;
using System.Reflection;

using Codabix;
using Codabix.Common;
using Codabix.Handlers.Configuration.DbConfig;

using Newtonsoft.Json.Linq;

/// <summary>An accessor of a configuration field: a property of the object or a virtual property.</summary>
internal interface IConfigFieldAccessor : IDynamicAccessor
{
    string GetName();

    Type GetValueType();
}

// The loader of one configuration datasource (ProjectContext.GetObjectToReadValuesFromDatabase()): reads and writes its records in the database
// (DbConfig tables, see the schema in StringTable.Database.cs) and in the JSON of the configuration protocol.
internal sealed partial class ConfigRecordLoader
{
    private static readonly string ParameterPrefix = StringTable.GetString2(-1202375604);

    private DatasourceInfo _Info;

    /// <summary>What the ConfigurationHandler needs to know about a datasource.</summary>
    internal sealed class DatasourceInfo
    {
        /// <summary>Read only: no field of the records can be written (a log like the notifications); listed newest first, paged.</summary>
        public bool IsReadOnly { get; init; }

        /// <summary>The condition every record read through the configuration meets.</summary>
        public string ReadCondition { get; init; }
    }

    internal partial struct StringPair
    {
        /// <summary>The column list of an INSERT.</summary>
        public string GetColumns() => _Columns;

        /// <summary>The value list of an INSERT.</summary>
        public string GetValues() => _Values;
    }

    private sealed partial class BindingEntry
    {
        public void SetAttribute(MetadataAttribute attribute) => _Attribute = attribute;

        public MetadataAttribute GetAttribute() => _Attribute;

        public void SetAccessor(IDynamicAccessor accessor)
        {
            _Accessor = accessor;
            if (_Attribute.DataType == null && accessor is IConfigFieldAccessor field)
                _Attribute.DataType = GetDataTypeName(field.GetValueType());
        }

        /// <summary>Gets the accessor of the field, or null for a class-level field (the action column).</summary>
        public IConfigFieldAccessor GetAccessor() => (IConfigFieldAccessor)_Accessor;

        /// <summary>The key of a field that holds a value (not the action column).</summary>
        public string GetKey() => _Accessor == null ? null : _Attribute.PropertyName;

        /// <summary>The database column of the field, or null when the field is not stored in the table of the datasource.</summary>
        public string GetColumn() =>
            _Accessor == null || _Attribute.FieldName == null || _Attribute.PropertyName == null
                ? null
                : DatasourceAttribute.GetColumnName(_Attribute.FieldName);

        /// <summary>Whether the field lists ids of other records kept in a link table.</summary>
        public bool IsLinkField() => _Accessor != null && _Attribute.JoinTable != null && _Attribute.PropertyName != null;
    }

    // ---- the datasource

    /// <summary>Gets the configuration object class.</summary>
    public Type GetObjectType() => _Observer.GetObservedType();

    /// <summary>Creates a new configuration object.</summary>
    public IAttributedConfigObject CreateObject() => _Observer.CreateInstance();

    /// <summary>Gets the name of the datasource.</summary>
    public string GetName() => _MetaAttribute.Name;

    /// <summary>Gets the table of the datasource (null when its records do not live in the database).</summary>
    public string GetTableName() => _MetaAttribute.TableName == null ? null : DatasourceAttribute.GetTableName(_MetaAttribute.TableName);

    /// <summary>Gets the condition the records changed through the configuration must meet, or null.</summary>
    public string GetChangeCondition() => _MetaAttribute.NullResolutionExpression;

    /// <summary>Whether a deleted record stays in its table, marked deleted (every table of the configuration).</summary>
    public bool KeepsDeletedRecords() => _MetaAttribute.TableName != null;

    /// <summary>Whether the records note who changed them last (every table of the configuration).</summary>
    public bool RecordsLastChange() => _MetaAttribute.TableName != null;

    public DatasourceInfo GetInfo() => _Info ??= new DatasourceInfo
    {
        IsReadOnly = !_ColumnAttributes.Any(static c => c.GetKey() != null && c.GetAttribute().CanWrite),
        ReadCondition = "1 = 1",
    };

    /// <summary>Gets the type name of a value type ("string", "int", "long", "double", "bool").</summary>
    internal static string GetDataTypeName(Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (type == typeof(string)) return "string";
        if (type == typeof(int)) return "int";
        if (type == typeof(long)) return "long";
        if (type == typeof(double)) return "double";
        if (type == typeof(bool)) return "bool";
        if (type == typeof(long[])) return "long[]";
        return null;
    }

    /// <summary>Gets the fields of the datasource and the virtual properties of the object.</summary>
    private IEnumerable<BindingEntry> GetCols(BasicConfigObject config)
    {
        foreach (var col in _ColumnAttributes)
            yield return col;

        if (config?.VirtualProperties != null)
        {
            foreach (var property in config.VirtualProperties)
            {
                var entry = new BindingEntry();
                entry.SetAttribute(property.GetMetadata());
                entry.SetAccessor(property);
                yield return entry;
            }
        }
    }

    private static bool IsHidden(BasicConfigObject config, string key) =>
        config?.HiddenNativeProperties != null && config.HiddenNativeProperties.Contains(key);

    // ---- JSON

    /// <summary>Writes the fields of the object that belong to the action into the JSON object.</summary>
    public void AppendValueToConfig(NodeService nodeService, IAttributedConfigObject obj, JObject json, string action, string initialAction)
    {
        var config = obj as BasicConfigObject;
        foreach (var col in GetCols(config))
        {
            string key = col.GetKey();
            if (key == null || IsHidden(config, key))
                continue;

            var accessor = col.GetAccessor();
            if (!col.GetAttribute().MetaColumnAppliedTo(action, accessor.GetName(), true))
                continue;

            json[key] = ToJson(accessor.Invoke(obj), col.GetAttribute());
        }
    }

    /// <summary>
    /// Reads the fields in the JSON object into the object. The keys of the fields the JSON does not hold are added
    /// to the fields to ignore when the record is updated.
    /// </summary>
    public void ReadFromJson(IAttributedConfigObject obj, JObject json)
    {
        var config = obj as BasicConfigObject;
        var ignore = obj.GetFieldsToIgnoreUpdate();
        foreach (var col in GetCols(config))
        {
            string key = col.GetKey();
            if (key == null)
                continue;

            if (!json.TryGetValue(key, out var token) || IsHidden(config, key))
            {
                if (!ignore.Contains(key))
                    ignore.Add(key);
                continue;
            }

            var attribute = col.GetAttribute();
            if (attribute.IsCanWriteGiven && !attribute.CanWrite && key != BasicConfigObject.JsonPropertyNameID)
                continue; // shown only

            var accessor = col.GetAccessor();
            accessor.Invoke(obj, FromJson(token, accessor.GetValueType(), attribute));
        }
    }

    private static JToken ToJson(object value, MetadataAttribute attribute)
    {
        switch (value)
        {
            case null:
                return JValue.CreateNull();
            case JToken token:
                return token;
            case DateTime time when attribute.DataType == "long":
                return new DateTimeOffset(DateTime.SpecifyKind(time, time.Kind == DateTimeKind.Unspecified ? DateTimeKind.Utc : time.Kind)).ToUnixTimeMilliseconds();
            default:
                return JToken.FromObject(value);
        }
    }

    private static object FromJson(JToken token, Type type, MetadataAttribute attribute)
    {
        if (type == typeof(object))
            return token is JValue plain ? plain.Value : token;

        if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined)
            return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;

        if (typeof(JToken).IsAssignableFrom(type))
            return token is JValue { Type: JTokenType.String } text ? JToken.Parse((string)text) : token;

        var plainType = Nullable.GetUnderlyingType(type) ?? type;
        if (plainType == typeof(DateTime) && token.Type == JTokenType.Integer)
            return DateTimeOffset.FromUnixTimeMilliseconds((long)token).UtcDateTime;

        return token.ToObject(type);
    }

    // ---- database

    /// <summary>Gets the columns to read for the action, joined by the separator.</summary>
    public string GetColumnList(string separator, string action)
    {
        return string.Join(separator, ColumnsFor(action).Select(static c => Database.QuoteIdentifier(c.GetColumn(), Database.IdentifierQuoteChar.Default)));
    }

    private IEnumerable<BindingEntry> ColumnsFor(string action) =>
        _ColumnAttributes.Where(c => c.GetColumn() != null && c.GetAttribute().MetaColumnAppliedTo(action, c.GetAccessor().GetName(), true));

    /// <summary>Reads the columns of the action (<see cref="GetColumnList(string, string)"/>) of the current row into the object.</summary>
    public void ReadRow(IAttributedConfigObject obj, DbDataReader reader, string action)
    {
        foreach (var col in ColumnsFor(action))
        {
            var accessor = col.GetAccessor();
            object value = reader[col.GetColumn()];
            accessor.Invoke(obj, FromDatabase(value, accessor.GetValueType()));
        }
    }

    private static object FromDatabase(object value, Type type)
    {
        if (value == null || value is DBNull)
            return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;

        var plainType = Nullable.GetUnderlyingType(type) ?? type;
        if (plainType == typeof(object) || plainType.IsInstanceOfType(value))
            return value;

        if (typeof(JToken).IsAssignableFrom(plainType))
            return JToken.Parse(Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!);

        return Convert.ChangeType(value, plainType, System.Globalization.CultureInfo.InvariantCulture);
    }

    private static object ToDatabase(object value)
    {
        return value switch
        {
            null => DBNull.Value,
            JToken token => token.ToString(Newtonsoft.Json.Formatting.None),
            _ => value,
        };
    }

    /// <summary>Gets the column and value lists of an INSERT of all columns (parameters @p0, @p1, ... from <paramref name="parameterCount"/> on).</summary>
    public StringPair GetInsertLists(ref int parameterCount)
    {
        var columns = new List<string>();
        var values = new List<string>();
        foreach (var col in _ColumnAttributes.Where(static c => c.GetColumn() != null))
        {
            columns.Add(Database.QuoteIdentifier(col.GetColumn(), Database.IdentifierQuoteChar.Default));
            values.Add(ParameterPrefix + (parameterCount++).ToInvariantString());
        }

        return new StringPair(string.Join(", ", columns), string.Join(", ", values));
    }

    private IEnumerable<BindingEntry> ColumnsToUpdate(IAttributedConfigObject obj)
    {
        var ignore = obj.GetFieldsToIgnoreUpdate();
        return _ColumnAttributes.Where(c => c.GetColumn() != null && c.GetAttribute().CanWrite && !ignore.Contains(c.GetKey()));
    }

    /// <summary>Gets the SET list of an UPDATE of the fields the object changes (parameters from <paramref name="parameterCount"/> on).</summary>
    public string GetUpdateList(IAttributedConfigObject obj, ref int parameterCount)
    {
        var assignments = new List<string>();
        foreach (var col in ColumnsToUpdate(obj))
        {
            assignments.Add(Database.QuoteIdentifier(col.GetColumn(), Database.IdentifierQuoteChar.Default) + " = " + ParameterPrefix + (parameterCount++).ToInvariantString());
        }

        return string.Join(", ", assignments);
    }

    /// <summary>Adds the parameters of <see cref="GetInsertLists(ref int)"/> (INSERT) or of <see cref="GetUpdateList(IAttributedConfigObject, ref int)"/> (UPDATE).</summary>
    public void AddParameters(IAttributedConfigObject obj, bool isUpdate, DbCommand command, ref int count)
    {
        var columns = isUpdate ? ColumnsToUpdate(obj) : _ColumnAttributes.Where(static c => c.GetColumn() != null);
        foreach (var col in columns)
        {
            command.AddParameterExt(ParameterPrefix + (count++).ToInvariantString(), ToDatabase(col.GetAccessor().Invoke(obj)));
        }
    }

    /// <summary>Reads the link fields (ids of other records) of the action for the objects.</summary>
    public void AppendValueToConfig(DbConnection connection, List<BasicConfigObject> objects, string action)
    {
        var ids = objects.Where(static o => o.id.HasValue).Select(static o => o.id!.Value).Distinct().ToList();
        foreach (var col in _ColumnAttributes.Where(c => c.IsLinkField() && c.GetAttribute().MetaColumnAppliedTo(action, c.GetAccessor().GetName(), true)))
        {
            var attribute = col.GetAttribute();
            var linked = new Dictionary<long, List<long>>();
            if (ids.Count > 0)
            {
                using var command = connection.CreateCommand();
                string source = Database.QuoteIdentifier(DatasourceAttribute.GetColumnName(attribute.JoinSourceColumn), Database.IdentifierQuoteChar.Default);
                string target = Database.QuoteIdentifier(DatasourceAttribute.GetColumnName(attribute.JoinTargetColumn), Database.IdentifierQuoteChar.Default);
                command.CommandText =
                    "SELECT " + source + ", " + target +
                    " FROM " + Database.QuoteIdentifier(DatasourceAttribute.GetTableName(attribute.JoinTable), Database.IdentifierQuoteChar.Default) +
                    " WHERE " + source + " IN (" + string.Join(", ", ids.Select(static i => i.ToInvariantString())) + ")" +
                    " ORDER BY " + target + ";";
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    long owner = Convert.ToInt64(reader.GetValue(0), System.Globalization.CultureInfo.InvariantCulture);
                    if (!linked.TryGetValue(owner, out var list))
                        linked.Add(owner, list = new List<long>());
                    list.Add(Convert.ToInt64(reader.GetValue(1), System.Globalization.CultureInfo.InvariantCulture));
                }
            }

            foreach (var obj in objects)
            {
                long[] values = obj.id.HasValue && linked.TryGetValue(obj.id.Value, out var list) ? list.ToArray() : Array.Empty<long>();
                col.GetAccessor().Invoke(obj, values);
            }
        }
    }

    /// <summary>Writes the link fields (ids of other records) the object changes into their link tables.</summary>
    public void WriteLinkFields(DbCommand command, BasicConfigObject obj)
    {
        var ignore = obj.GetFieldsToIgnoreUpdate();
        foreach (var col in _ColumnAttributes.Where(static c => c.IsLinkField()))
        {
            var attribute = col.GetAttribute();
            if (!attribute.CanWrite || ignore.Contains(col.GetKey()) || !obj.id.HasValue)
                continue;

            string table = Database.QuoteIdentifier(DatasourceAttribute.GetTableName(attribute.JoinTable), Database.IdentifierQuoteChar.Default);
            string source = Database.QuoteIdentifier(DatasourceAttribute.GetColumnName(attribute.JoinSourceColumn), Database.IdentifierQuoteChar.Default);
            string target = Database.QuoteIdentifier(DatasourceAttribute.GetColumnName(attribute.JoinTargetColumn), Database.IdentifierQuoteChar.Default);

            command.CommandText = "DELETE FROM " + table + " WHERE " + source + " = @Source;";
            command.AddParameterExt("@Source", obj.id.Value);
            command.ExecuteNonQuery();
            command.Parameters.Clear();

            var values = (col.GetAccessor().Invoke(obj) as IEnumerable)?.Cast<object>().Select(static v => Convert.ToInt64(v, System.Globalization.CultureInfo.InvariantCulture)).Distinct() ?? Enumerable.Empty<long>();
            foreach (long value in values)
            {
                command.CommandText =
                    "INSERT INTO " + table + " (" + source + ", " + target + ", \"uModifiedBy\", \"uModifiedAt\", \"uCreatedBy\", \"uCreatedAt\")" +
                    " VALUES (@Source, @Target, 1, " + command.GetNowExpression() + ", 1, " + command.GetNowExpression() + ");";
                command.AddParameterExt("@Source", obj.id.Value);
                command.AddParameterExt("@Target", value);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
            }
        }
    }

    /// <summary>Lists the columns of the datasource for the action (<see cref="GetColumnsJsonAsync"/>).</summary>
    public Task<JArray> ListColumnsAsync(DbConnection connection, string action, long? objectId, BasicConfigObject config)
    {
        return GetColumnsJsonAsync(config, action, objectId, connection);
    }
}

internal sealed partial class PropertyBinding : IConfigFieldAccessor
{
    public string GetName() => _Property.Name;

    public Type GetValueType() => _Property.PropertyType;

    public object Invoke(object target) => _Property.GetValue(target);

    public void Invoke(object target, object value) => _Property.SetValue(target, value);
}

internal static class DbRecordQueryExtensions
{
    /// <summary>Lists the choices of a field (value and text; the condition is the parent of a choice).</summary>
    public static Task<IList<BoundParameter>> GetFilters(this IDbRecordQuery query, DbConnection connection, string action, long? id)
        => query.GetChoicesAsync(connection, action, id);
}
