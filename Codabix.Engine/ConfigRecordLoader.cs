/*
 * Reads column metadata from the observed configuration type by reflection and turns it into JSON
 * column descriptions for a given action. The constructor collects MetadataAttribute entries from
 * the type's properties, each bound through a PropertyBinding. It also collects foreign-key
 * attributes declared on the type itself, which get no accessor, then sorts all entries by ordinal
 * name. GetColumnsJsonAsync filters the columns returned for the config and emits a
 * property/column pair for each one. It can attach selectable options taken either from a
 * resolver's filters or from rows of a related table read over the supplied connection.
 */
using System.Data.Common;
using System.Reflection;
using System.Text;

using Codabix;
using Codabix.Core;
using Codabix.Handlers.Configuration.DbConfig;

using Newtonsoft.Json.Linq;

using Lorvirix;

using Codabix.Common;

#pragma warning disable 1591

internal sealed partial class ConfigRecordLoader
{
    private readonly INodeObserver _Observer;

    private DatasourceAttribute _MetaAttribute;

    /// <summary>
    /// Entries are sorted by attribute Name once construction ends. Under string.CompareOrdinal a
    /// null name sorts before every other name.
    /// </summary>
    private BindingEntry[] _ColumnAttributes;

    public ConfigRecordLoader(INodeObserver observer)
    {
        _Observer = observer;

        var metaAttribute = observer.GetObservedType().GetCustomAttribute<DatasourceAttribute>();
        _MetaAttribute = metaAttribute;

        var columns = new List<BindingEntry>();

        foreach (var property in observer.GetObservedType().GetProperties())
        {
            // The false argument means inherited attributes are ignored, so only attributes
            // declared directly on the property are read.
            var attribute = property.GetCustomAttribute<MetadataAttribute>(false);
            if (attribute != null)
            {
                var entry = new BindingEntry();
                entry.SetAttribute(attribute);
                entry.SetAccessor(new PropertyBinding(property));
                columns.Add(entry);
            }
        }

        // Only foreign-key attributes on the type are kept, and each is passed to the observer
        // before being added. These entries never get SetAccessor, which is why
        // GetColumnsJsonAsync allows for a null accessor.
        foreach (var attribute in observer.GetObservedType().GetCustomAttributes<MetadataAttribute>())
        {
            if(attribute.Type == FieldKind.ForeignKey)
            {
                var entry = new BindingEntry();
                entry.SetAttribute(attribute);

                observer.Notify(attribute);

                columns.Add(entry);
            }
        }

        _ColumnAttributes = columns.ToArray();

        // Ordinal sorting keeps column order independent of the order GetProperties returns and of
        // the current culture.
        Array.Sort(_ColumnAttributes, (a, b) => string.CompareOrdinal(a.GetAttribute().Name, b.GetAttribute().Name));
    }

    internal partial struct StringPair
    {
        private readonly string _Columns;

        private readonly string _Values;

        public StringPair(string columns, string values)
        {
            _Columns = columns;
            _Values = values;
        }
    }

    private static List<string> _DataTypesNeedingLength = new List<string>()
    {
        StringTable.GetString2(-1202369061),
        StringTable.GetString2(-1202369265),
        StringTable.GetString2(-1202369258),
        StringTable.GetString2(-1202369036),
        StringTable.GetString2(-1202327486),
        StringTable.GetString2(-1202327469),
        StringTable.GetString2(-1202327458),
        StringTable.GetString2(-1202327441),
    };

    /// <summary>
    /// Returns one object per column that passes the filters below, each holding a property part
    /// and a column part. When parentId has a value, SkipWithParent columns are dropped. The
    /// connection is used both by resolvers and for direct queries, so ExecuteReader needs it open.
    /// </summary>
    public async Task<JArray> GetColumnsJsonAsync(BasicConfigObject config, string action, long? parentId, DbConnection connection)
    {
        var list = new JArray();
        var cols = this.GetCols(config);

        foreach (var col in cols)
        {
            var accessor = col.GetAccessor();
            var accessorName = accessor != null ? accessor.GetName() : null;

            // The attribute decides from the action and the accessor name whether it applies; a
            // foreign-key entry passes a null name.
            if (!col.GetAttribute().MetaColumnAppliedTo(action, accessorName, true))
                continue;

            if (col.GetAttribute().Name == null)
                continue;

            if (parentId.HasValue && col.GetAttribute().SkipWithParent)
                continue;

            var colType = col.GetAttribute().Type;
            // Example: a Parent column with parentId null is described as Integer, while with
            // parentId 5 it stays Parent.
            if (colType == FieldKind.Parent)
            {
                if (!parentId.HasValue)
                    colType = FieldKind.Integer;
            }

            var property = new JObject(
                new JProperty(StringTable.GetString2(-1202369838), col.GetAttribute().PropertyName)
            );

            var column = new JObject(
                new JProperty(StringTable.GetString2(-1202369838), col.GetAttribute().Name), 
                new JProperty(StringTable.GetString2(-1202369825), EnumDescriptions.GetDescription(colType)), 
                new JProperty(StringTable.GetString2(-1202327593), col.GetAttribute().Primitive)
            );

            // The property and column objects are filled further after being placed in the list,
            // with the data type and the options.
            list.Add(new JObject(
                new JProperty(StringTable.GetString2(-1202327752), property),
                new JProperty(StringTable.GetString2(-1202327607), column)));

            // Foreign-key columns get neither a data type nor options; the check below ends their
            // handling here.
            if (col.GetAttribute().Type != FieldKind.ForeignKey)
            {
                property.Add(StringTable.GetString2(-1202369825), (JToken)col.GetAttribute().DataType);
            }

            if (col.GetAttribute().Type == FieldKind.ForeignKey)
                continue;

            if (col.GetAttribute().ResolverType != null || col.GetAttribute().ResolverObject != null)
            {
                // A supplied ResolverObject wins. Otherwise a new instance is created from
                // ResolverType on each call, so that type needs a public parameterless
                // constructor.
                var resolver = col.GetAttribute().ResolverObject ?? (IDbRecordQuery)col.GetAttribute().ResolverType.GetConstructor(Type.EmptyTypes).Invoke(null);

                var filter = await resolver.GetFilters(connection, action, parentId);
                // A null filter list adds no options key at all, while an empty list adds an empty
                // array.
                if (filter != null)
                {
                    var filterOut = new JArray();

                    column.Add(StringTable.GetString2(-1202327578), filterOut);

                    for (int i = 0; i < filter.Count; i++)
                    {
                        var row = filter[i];
                        var rowJObj = new JObject(
                            new JProperty(StringTable.GetString2(-1202327559), row.GetValue()),
                            new JProperty(StringTable.GetString2(-1202358415), row.GetText()));

                        if (row.HasCondition())
                        {
                            rowJObj.Add(StringTable.GetString2(-1202369258), row.GetCondition());
                        }

                        filterOut.Add(rowJObj);
                    }
                }
            }
            else if (col.GetAttribute().RelationModuleTable != null)
            {
                // Without a resolver, the options are read straight from the related table.
                var filterOut = new JArray();
                column.Add(StringTable.GetString2(-1202327578), filterOut);

                using var cmd = connection.CreateCommand();

                // The name of the code field is derived per connection, so it can differ between
                // database kinds.
                var codeField = col.GetAttribute().GetDatabaseNameboxCode(connection);

                // The query is assembled from the code field, the optional condition, and the
                // quoted table name. The reader below expects column 0 as Int64, column 1 as a
                // string and, only when a condition is set, column 2 as a nullable Int64.
                cmd.CommandText = StringTable.GetString2(-1202327675) + 
                    codeField + 
                    (col.GetAttribute().RelationModuleCondition == null ? string.Empty : StringTable.GetString2(-1202377053) + col.GetAttribute().RelationModuleCondition) +
                    StringTable.GetString2(-1202330210) + Database.QuoteIdentifier(col.GetAttribute().RelationModuleTable, Database.IdentifierQuoteChar.Default) + StringTable.GetString2(-1202327655) + 
                    codeField +
                    StringTable.GetString2(-1202387251);

                using var rd = cmd.ExecuteReader();

                while (rd.Read())
                {
                    var val = rd.GetInt64(0);
                    var name = rd.GetString(1);

                    var rowJObj = new JObject(
                        new JProperty(StringTable.GetString2(-1202327559), val),
                        new JProperty(StringTable.GetString2(-1202358415), name));

                    if (col.GetAttribute().RelationModuleCondition != null)
                    {
                        // A database null becomes a null condition, so the key is still written
                        // but holds null.
                        long? cond = !rd.IsDBNull(2) ? rd.GetInt64(2) : null;
                        rowJObj.Add(StringTable.GetString2(-1202369258), cond);
                    }

                    filterOut.Add(rowJObj);
                }
            }
        }

        return list;
    }

    private sealed partial class BindingEntry
    {
        private MetadataAttribute _Attribute;

        /// <summary>
        /// Stays unset for type-level foreign-key entries, which have no property to read.
        /// </summary>
        private IDynamicAccessor _Accessor;
    }
}

internal sealed partial class PropertyBinding : IDynamicAccessor
{
    private readonly PropertyInfo _Property;

    public PropertyBinding(PropertyInfo property)
    {
        Guard.DenyNull(property, StringTable.GetString2(-1202327752), false);
        _Property = property;
    }

    public override string ToString()
    {
        return GetName();
    }
}
