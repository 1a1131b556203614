using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Codabix;
using Codabix.Common;
using Codabix.Configuration;
using Lorvirix;

/// <summary>
/// Loading the node tree from the main database and the SQL of the node rows (tNode), their last values (tNodeValue)
/// and the history values (HistoryValues / NodeHistoryValue_&lt;id&gt;), in the schema the database area ships
/// (see StringTable.Database.cs). Node changes are written by the database writer (<see cref="DbCommandPipeline"/>)
/// when their transaction commits.
/// </summary>
internal sealed partial class NodeStore
{
    private const string NodeTable = "tNode";
    private const string NodeValueTable = "tNodeValue";
    private const string NodeUserGroupTable = "tNode_UserGroup";
    private const string HistoryValuesTable = "HistoryValues";

    /// <summary>The local identifier of the root node of the tree ('Nodes', seeded with the database).</summary>
    internal const long MainNodeId = 1;

    private const string NodeColumns =
        "\"uIndex\", \"uUUID\", \"uParent\", \"uPosition\", \"uVirtualLinkDestination\", \"uName\", \"uDisplayName\", \"uDescription\", " +
        "\"uType\", \"uValueType\", \"uPath\", \"uLocation\", \"uPathType\", \"uUnit\", \"uHistoryOptions\", \"uHistoryInterval\", " +
        "\"uMaxValueAge\", \"uHistoryResolution\", \"uMaxHistoryValues\", \"uMaxHistoryAge\", \"uMinValue\", \"uMaxValue\", \"uHysteresis\", " +
        "\"uScalingFactor\", \"uScalingOffset\", \"uFormat\", \"uToken\", \"uReadPropertyAccess\", \"uWritePropertyAccess\", \"uOperationAccess\"";

    private static string Q(string identifier) => Database.QuoteIdentifier(identifier);

    #region Loading

    private void LoadFromDatabase()
    {
        rootNode.UpdatePath();
        var rows = new List<NodeRow>();
        var values = new Dictionary<long, (string Value, long? ValueType, int StatusCode, string StatusText, long TimestampTicks)>();

        using (var connection = Database.OpenDbConnection(DatabaseKind.Main))
        using (var cmd = connection.CreateCommand())
        {
            foreach (var type in LoadUserTypes(cmd))
            {
                lock (typesById)
                {
                    typesById[type.Identifier!.Value] = type;
                    if (type.Identifier.Value >= nextTypeId)
                    {
                        nextTypeId = type.Identifier.Value + 1;
                    }
                }
            }

            cmd.SetCommandTextExt("SELECT " + NodeColumns + " FROM " + Q(NodeTable) + " WHERE COALESCE(" + Q("uIsDeleted") + ", 0) = 0 ORDER BY " + Q("uPosition") + ", " + Q("uIndex"));
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    rows.Add(NodeRow.Read(reader));
                }
            }

            cmd.SetCommandTextExt("SELECT " + Q("uNode") + ", " + Q("uValue") + ", " + Q("uValueType") + ", " + Q("uStatusCode") + ", " + Q("uStatusText") + ", " + Q("uTimestampTicks") +
                " FROM " + Q(NodeValueTable));
            using (var reader = cmd.ExecuteReader())
            {
                while (reader.Read())
                {
                    values[reader.GetInt64(0)] = (
                        reader.IsDBNull(1) ? null : reader.GetString(1),
                        reader.IsDBNull(2) ? null : reader.GetInt64(2),
                        reader.IsDBNull(3) ? 0 : Convert.ToInt32(reader.GetValue(3), CultureInfo.InvariantCulture),
                        reader.IsDBNull(4) ? null : reader.GetString(4),
                        reader.IsDBNull(5) ? DateTime.UtcNow.Ticks : Convert.ToInt64(reader.GetValue(5), CultureInfo.InvariantCulture));
                }
            }
        }

        var nodes = new Dictionary<long, TreeNode>();
        foreach (var row in rows)
        {
            var node = new TreeNode(this, row.Id, row.Guid);
            ApplyRow(node, row);
            nodes.Add(row.Id, node);
            RegisterNode(node);
        }

        foreach (var row in rows)
        {
            var node = nodes[row.Id];
            var parent = row.Parent is long parentId && nodes.TryGetValue(parentId, out var p) ? p : rootNode;
            node.SetParent(parent);
            parent.ChildList.Add(node);
            parent.InvalidateChildren();
        }

        foreach (var row in rows)
        {
            if (row.LinkDestination is long destinationId && nodes.TryGetValue(destinationId, out var target))
            {
                var node = nodes[row.Id];
                node.SetLinkTarget(target);
                target.LinkSourceList.Add(node);
            }
        }

        foreach (var row in rows)
        {
            if (values.TryGetValue(row.Id, out var stored))
            {
                var node = nodes[row.Id];
                var value = DeserializeValue(node, stored.Value, stored.ValueType, stored.StatusCode, stored.StatusText, new DateTime(stored.TimestampTicks, DateTimeKind.Utc));
                node.SetCurrentValue(value);
                node.LastValueChange = (null, value, ToDouble(value.Value));
            }
        }

        rootNode.UpdatePath();
    }

    private List<CodabixType> LoadUserTypes(DbCommand cmd)
    {
        try
        {
            return Database.LoadTypes(cmd, false, null);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            CodabixRuntimeLog.LogWarning("The user types could not be loaded: " + ex.Message);
            return new List<CodabixType>();
        }
    }

    private CodabixType SaveUserType(CodabixType type)
    {
        long id;
        lock (typesById)
        {
            if (nextTypeId < CodabixType.UserDefinedTypeIDOffset)
            {
                nextTypeId = CodabixType.UserDefinedTypeIDOffset;
            }

            id = type.Identifier ?? nextTypeId++;
        }

        var stored = type.Identifier == id
            ? type
            : new CodabixType(id, type.Name, type.DisplayName ?? type.Name, type.Description ?? string.Empty, type.FullName ?? type.Name, type.TypeCode,
                type.Fields, type.Length, type.Dimensions, type.Values, type.Validators, type.DefaultValue, type.DefaultValueRaw);
        using (var connection = Database.OpenDbConnection(DatabaseKind.Main))
        using (var transaction = connection.BeginTransactionExt())
        using (var cmd = connection.CreateCommand())
        {
            cmd.Transaction = transaction;
            try
            {
                Database.SaveTypes(cmd, new[] { stored }, true);
                transaction.Commit();
            }
            catch
            {
                transaction.RollbackIgnoreException();
                throw;
            }
        }

        lock (typesById)
        {
            typesById[id] = stored;
        }

        return stored;
    }

    private void ApplyRow(TreeNode node, NodeRow row)
    {
        node.SetProperty(CodabixNodeProperty.Name, row.Name);
        node.SetProperty(CodabixNodeProperty.DisplayName, row.DisplayName);
        node.SetProperty(CodabixNodeProperty.Description, row.Description);
        node.SetProperty(CodabixNodeProperty.Location, row.Location);
        node.SetProperty(CodabixNodeProperty.Type, (CodabixNodeType)row.Type);
        node.SetProperty(CodabixNodeProperty.ValueType, GetTypeById(row.ValueType));
        var pathType = GetTypeById(row.PathType);
        node.SetProperty(CodabixNodeProperty.PathType, pathType);
        node.SetProperty(CodabixNodeProperty.Path, DeserializePath(row.Path, pathType));
        node.SetProperty(CodabixNodeProperty.Unit, row.Unit);
        node.SetProperty(CodabixNodeProperty.HistoryOptions, (CodabixNodeHistoryOptions)row.HistoryOptions);
        node.SetProperty(CodabixNodeProperty.HistoryInterval, row.HistoryInterval);
        node.SetProperty(CodabixNodeProperty.MaxValueAge, row.MaxValueAge);
        node.SetProperty(CodabixNodeProperty.HistoryResolution, row.HistoryResolution);
        node.SetProperty(CodabixNodeProperty.MaxHistoryValues, row.MaxHistoryValues);
        node.SetProperty(CodabixNodeProperty.MaxHistoryAge, row.MaxHistoryAge);
        node.SetProperty(CodabixNodeProperty.MinValue, row.MinValue);
        node.SetProperty(CodabixNodeProperty.MaxValue, row.MaxValue);
        node.SetProperty(CodabixNodeProperty.Hysteresis, row.Hysteresis);
        node.SetProperty(CodabixNodeProperty.ScalingFactor, row.ScalingFactor);
        node.SetProperty(CodabixNodeProperty.ScalingOffset, row.ScalingOffset);
        node.SetProperty(CodabixNodeProperty.Format, row.Format);
        // a row whose accesses were never set (all 0, like the seeded root node) gets the full accesses
        bool accessesUnset = row.ReadPropertyAccess == 0 && row.WritePropertyAccess == 0 && row.OperationAccess == 0;
        node.SetProperty(CodabixNodeProperty.ReadPropertyAccess, accessesUnset ? CodabixNodePropertyAccess.Full : (CodabixNodePropertyAccess)row.ReadPropertyAccess);
        node.SetProperty(CodabixNodeProperty.WritePropertyAccess, accessesUnset ? CodabixNodePropertyAccess.Full : (CodabixNodePropertyAccess)row.WritePropertyAccess);
        node.SetProperty(CodabixNodeProperty.OperationAccess, accessesUnset ? CodabixNodeOperationAccess.Full : (CodabixNodeOperationAccess)row.OperationAccess);
        node.SetProperty(CodabixNodeProperty.Position, row.Position);
        node.SetSecurityCode(ParseToken(row.Token) ?? CreateSecurityCode());
        node.IsValuePersistent = true;
    }

    private static byte[] ParseToken(string token)
    {
        if (string.IsNullOrEmpty(token))
        {
            return null;
        }

        try
        {
            return Convert.FromBase64String(token);
        }
        catch (FormatException)
        {
            return Encoding.UTF8.GetBytes(token);
        }
    }

    internal static byte[] CreateSecurityCode() => RandomNumberGenerator.GetBytes(24);

    private static byte[] SerializePath(object path, CodabixType pathType)
    {
        if (path == null)
        {
            return null;
        }

        var type = ICodabixNode.GetEffectivePathType(pathType);
        string text;
        try
        {
            text = CodabixSerializer.Serialize(CodabixConvert.ChangeType(path, type), type);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            text = Convert.ToString(path, CultureInfo.InvariantCulture);
        }

        return Encoding.UTF8.GetBytes(text ?? string.Empty);
    }

    private static object DeserializePath(byte[] data, CodabixType pathType)
    {
        if (data == null)
        {
            return null;
        }

        var text = Encoding.UTF8.GetString(data);
        var type = ICodabixNode.GetEffectivePathType(pathType);
        try
        {
            return CodabixSerializer.Deserialize(text, type);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            return text;
        }
    }

    private sealed class NodeRow
    {
        public long Id;
        public Guid Guid;
        public long? Parent;
        public long Position;
        public long? LinkDestination;
        public string Name, DisplayName, Description, Location, Unit, Format, Token;
        public int Type, HistoryOptions;
        public long? ValueType, PathType, MaxHistoryValues, MaxHistoryAge;
        public byte[] Path;
        public int? HistoryInterval, MaxValueAge;
        public double? HistoryResolution, MinValue, MaxValue, Hysteresis, ScalingFactor, ScalingOffset;
        public long ReadPropertyAccess, WritePropertyAccess, OperationAccess;

        public static NodeRow Read(DbDataReader r)
        {
            long? L(int i) => r.IsDBNull(i) ? null : Convert.ToInt64(r.GetValue(i), CultureInfo.InvariantCulture);
            int? I(int i) => r.IsDBNull(i) ? null : Convert.ToInt32(r.GetValue(i), CultureInfo.InvariantCulture);
            double? D(int i) => r.IsDBNull(i) ? null : Convert.ToDouble(r.GetValue(i), CultureInfo.InvariantCulture);
            string S(int i) => r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i), CultureInfo.InvariantCulture);

            return new NodeRow
            {
                Id = L(0)!.Value,
                Guid = Guid.Parse(S(1)!),
                Parent = L(2),
                Position = L(3) ?? 0,
                LinkDestination = L(4),
                Name = S(5),
                DisplayName = S(6),
                Description = S(7),
                Type = I(8) ?? 0,
                ValueType = L(9),
                Path = r.IsDBNull(10) ? null : (r.GetValue(10) is byte[] bytes ? bytes : Encoding.UTF8.GetBytes(S(10)!)),
                Location = S(11),
                PathType = L(12),
                Unit = S(13),
                HistoryOptions = I(14) ?? 0,
                HistoryInterval = I(15),
                MaxValueAge = I(16),
                HistoryResolution = D(17),
                MaxHistoryValues = L(18),
                MaxHistoryAge = L(19),
                MinValue = D(20),
                MaxValue = D(21),
                Hysteresis = D(22),
                ScalingFactor = D(23),
                ScalingOffset = D(24),
                Format = S(25),
                Token = S(26),
                ReadPropertyAccess = L(27) ?? (long)CodabixNodePropertyAccess.Full,
                WritePropertyAccess = L(28) ?? (long)CodabixNodePropertyAccess.Full,
                OperationAccess = L(29) ?? (long)CodabixNodeOperationAccess.Full,
            };
        }
    }

    #endregion

    #region Node rows (executed by the database writer when the transaction commits)

    /// <summary>Creates the command that inserts the row of a new node (its state at the time of the call).</summary>
    internal Action<DbCommand> CreateInsertNodeCommand(TreeNode node)
    {
        var values = CaptureNodeColumns(node);
        return cmd =>
        {
            cmd.Parameters.Clear();
            var names = NodeColumns.Split(',').Select(static c => c.Trim()).ToArray();
            var sql = new StringBuilder("INSERT INTO ").Append(Q(NodeTable)).Append(" (").Append(NodeColumns)
                .Append(", \"uIsDeleted\", \"uModifiedBy\", \"uModifiedAt\", \"uCreatedBy\", \"uCreatedAt\") VALUES (");
            for (int i = 0; i < names.Length; i++)
            {
                sql.Append("@p").Append(i.ToString(CultureInfo.InvariantCulture)).Append(", ");
                AddParameter(cmd, "@p" + i.ToString(CultureInfo.InvariantCulture), values[i]);
            }

            sql.Append("0, ").Append(Database.SystemUserId.ToString(CultureInfo.InvariantCulture)).Append(", ").Append(cmd.GetNowExpression())
                .Append(", ").Append(Database.SystemUserId.ToString(CultureInfo.InvariantCulture)).Append(", ").Append(cmd.GetNowExpression()).Append(")");
            if (cmd.IsMsSqlCommand())
            {
                cmd.SetCommandTextExt("SET IDENTITY_INSERT " + Q(NodeTable) + " ON; " + sql + "; SET IDENTITY_INSERT " + Q(NodeTable) + " OFF;");
            }
            else
            {
                cmd.SetCommandTextExt(sql.ToString());
            }

            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
        };
    }

    /// <summary>Creates the command that writes the current state of an existing node to its row.</summary>
    internal Action<DbCommand> CreateUpdateNodeCommand(TreeNode node)
    {
        var values = CaptureNodeColumns(node);
        return cmd =>
        {
            cmd.Parameters.Clear();
            var names = NodeColumns.Split(',').Select(static c => c.Trim()).ToArray();
            var sql = new StringBuilder("UPDATE ").Append(Q(NodeTable)).Append(" SET ");
            for (int i = 1; i < names.Length; i++)
            {
                sql.Append(names[i]).Append(" = @p").Append(i.ToString(CultureInfo.InvariantCulture)).Append(", ");
                AddParameter(cmd, "@p" + i.ToString(CultureInfo.InvariantCulture), values[i]);
            }

            sql.Append("\"uModifiedBy\" = ").Append(Database.SystemUserId.ToString(CultureInfo.InvariantCulture)).Append(", \"uModifiedAt\" = ").Append(cmd.GetNowExpression())
                .Append(" WHERE \"uIndex\" = @p0");
            AddParameter(cmd, "@p0", values[0]);
            cmd.SetCommandTextExt(sql.ToString());
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
        };
    }

    /// <summary>Creates the command that deletes the row of a node with its last value and user group assignments.</summary>
    internal Action<DbCommand> CreateDeleteNodeCommand(long nodeId)
    {
        return cmd =>
        {
            foreach (var (table, column) in new[] { (NodeValueTable, "uNode"), (NodeUserGroupTable, "uNode"), (NodeTable, "uIndex") })
            {
                cmd.Parameters.Clear();
                cmd.SetCommandTextExt("DELETE FROM " + Q(table) + " WHERE " + Q(column) + " = @id");
                cmd.AddParameterExt("@id", nodeId);
                cmd.ExecuteNonQuery();
            }

            cmd.Parameters.Clear();
        };
    }

    private static void AddParameter(DbCommand cmd, string name, object value)
    {
        var parameter = cmd.AddParameterExt(name, value ?? DBNull.Value);
        if (value is byte[])
        {
            parameter.DbType = DbType.Binary;
        }
        else if (value == null)
        {
            parameter.Value = DBNull.Value;
        }
    }

    private object[] CaptureNodeColumns(TreeNode node)
    {
        var parent = node.GetParent();
        var link = node.GetLinkTarget();
        var code = node.GetSecurityCodeBytes();
        return new object[]
        {
            node.GetLocalId()!.Value,
            node.GetGlobalId()!.Value.ToString("D"),
            parent == null || parent.IsRoot ? null : parent.GetLocalId(),
            node.Position,
            link?.GetLocalId(),
            node.GetName(),
            node.GetDisplayName(),
            node.GetDescription(),
            (int)node.GetNodeType(),
            node.GetDeclaredValueType()?.Identifier,
            SerializePath(node.GetPath(), node.GetPathType()),
            node.Location,
            node.GetPathType()?.Identifier,
            node.RealUnit,
            (int)node.RealHistoryOptions,
            node.RealHistoryInterval,
            node.MaxValueAge,
            node.RealHistoryResolution,
            node.RealMaxHistoryValues,
            node.RealMaxHistoryAge,
            node.MinValue,
            node.MaxValue,
            node.Hysteresis,
            node.RealScalingFactor,
            node.RealScalingOffset,
            node.GetFormat(),
            code == null ? null : Convert.ToBase64String(code),
            (long)node.ReadPropertyAccess,
            (long)node.WritePropertyAccess,
            (long)node.OperationAccess,
        };
    }

    #endregion

    #region History values

    private IEnumerable<CodabixStoredNodeValue> QueryHistoryValues(TreeNode node, long nodeId, DateTime? startTime, DateTime? endTime, int? maxCount, bool descending)
    {
        var result = new List<CodabixStoredNodeValue>();
        bool perNode = CodabixProjectSettings.Instance.HistoryValueMode == CodabixHistoryValueMode.TablePerNode;
        using (var connection = Database.OpenDbConnection(DatabaseKind.History))
        using (var cmd = connection.CreateCommand())
        {
            string table = perNode ? Database.PerNodeHistoryValueTablePrefix + nodeId.ToString(CultureInfo.InvariantCulture) : HistoryValuesTable;
            var conditions = new List<string>();
            if (!perNode)
            {
                conditions.Add(Q("uNode") + " = @node");
                cmd.AddParameterExt("@node", nodeId);
            }

            if (startTime.HasValue)
            {
                conditions.Add(Q("uTimestampTicks") + " >= @start");
                cmd.AddParameterExt("@start", ToUtc(startTime.Value).Ticks);
            }

            if (endTime.HasValue)
            {
                conditions.Add(Q("uTimestampTicks") + " <= @end");
                cmd.AddParameterExt("@end", ToUtc(endTime.Value).Ticks);
            }

            bool isMsSql = cmd.IsMsSqlCommand();
            string top = maxCount.HasValue && isMsSql ? "TOP (" + maxCount.Value.ToString(CultureInfo.InvariantCulture) + ") " : string.Empty;
            string limit = maxCount.HasValue && !isMsSql ? " LIMIT " + maxCount.Value.ToString(CultureInfo.InvariantCulture) : string.Empty;
            string order = descending ? " DESC" : " ASC";
            cmd.SetCommandTextExt("SELECT " + top + Q("uValue") + ", " + Q("uValueType") + ", " + Q("uStatusCode") + ", " + Q("uStatusText") + ", " +
                Q("uTimestampTicks") + ", " + Q("uServerTimestampTicks") + " FROM " + Q(table) +
                (conditions.Count > 0 ? " WHERE " + string.Join(" AND ", conditions) : string.Empty) +
                " ORDER BY " + Q("uTimestampTicks") + order + ", " + Q("uIndex") + order + limit);

            try
            {
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var text = reader.IsDBNull(0) ? null : reader.GetString(0);
                        long? typeId = reader.IsDBNull(1) ? null : Convert.ToInt64(reader.GetValue(1), CultureInfo.InvariantCulture);
                        int statusCode = reader.IsDBNull(2) ? 0 : Convert.ToInt32(reader.GetValue(2), CultureInfo.InvariantCulture);
                        string statusText = reader.IsDBNull(3) ? null : reader.GetString(3);
                        var timestamp = new DateTime(Convert.ToInt64(reader.GetValue(4), CultureInfo.InvariantCulture), DateTimeKind.Utc);
                        var received = reader.IsDBNull(5) ? timestamp : new DateTime(Convert.ToInt64(reader.GetValue(5), CultureInfo.InvariantCulture), DateTimeKind.Utc);
                        var value = DeserializeValue(node, text, typeId, statusCode, statusText, timestamp);
                        result.Add(new CodabixStoredNodeValue(value.Value, GetTypeById(typeId) ?? node.GetValueType(), value.Status, timestamp, received));
                    }
                }
            }
            catch (DbException ex) when (perNode && Database.IsMissingTableError(ex))
            {
                // the node has no history table (yet)
            }
        }

        return result;
    }

    private static DateTime ToUtc(DateTime time) => time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);

    #endregion
}

internal sealed partial class NodeStore
{
    /// <summary>The last value of a node as the database stores it (the row of tNodeValue).</summary>
    internal sealed class LastValue
    {
        private readonly long nodeId;
        private string value;
        private long? valueTypeId;
        private int statusCode;
        private string statusText;
        private DateTime timestamp;
        private int category;

        public LastValue(long nodeId)
        {
            this.nodeId = nodeId;
        }

        public void Set(TreeNode node, CodabixNodeValue nodeValue)
        {
            value = SerializeValue(node, nodeValue, out var type);
            valueTypeId = type?.Identifier;
            statusCode = (int)nodeValue.Status.StatusCode;
            statusText = nodeValue.Status.StatusText;
            timestamp = ToUtc(nodeValue.Timestamp);
#pragma warning disable CS0612, CS0618
            category = (int)nodeValue.Category;
#pragma warning restore CS0612, CS0618
        }

        /// <summary>Writes the row (run by the database writer on the main database).</summary>
        public void Write(DbCommand cmd)
        {
            var now = DateTime.UtcNow;
            cmd.Parameters.Clear();
            cmd.SetCommandTextExt("DELETE FROM " + Q(NodeValueTable) + " WHERE " + Q("uNode") + " = @node");
            cmd.AddParameterExt("@node", nodeId);
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();

            string user = Database.SystemUserId.ToString(CultureInfo.InvariantCulture);
            cmd.SetCommandTextExt("INSERT INTO " + Q(NodeValueTable) + " (" + Q("uNode") + ", " + Q("uSequence") + ", " + Q("uCategory") + ", " + Q("uValueType") + ", " +
                Q("uValue") + ", " + Q("uStatusCode") + ", " + Q("uStatusText") + ", " + Q("uTimestamp") + ", " + Q("uTimestampTicks") + ", " +
                Q("uServerTimestamp") + ", " + Q("uServerTimestampTicks") + ", " + Q("uModifiedBy") + ", " + Q("uModifiedAt") + ", " + Q("uCreatedBy") + ", " + Q("uCreatedAt") +
                ") VALUES (@node, @sequence, @category, @valueType, @value, @statusCode, @statusText, @timestamp, @timestampTicks, @serverTimestamp, @serverTimestampTicks, " +
                user + ", " + cmd.GetNowExpression() + ", " + user + ", " + cmd.GetNowExpression() + ")");
            cmd.AddParameterExt("@node", nodeId);
            cmd.AddParameterExt("@sequence", now.Ticks);
            cmd.AddParameterExt("@category", category);
            cmd.AddParameterExt("@valueType", valueTypeId ?? 0L);
            cmd.AddParameterExt("@value", value ?? string.Empty);
            cmd.AddParameterExt("@statusCode", statusCode);
            cmd.AddParameterExt("@statusText", (object)statusText ?? DBNull.Value);
            cmd.AddParameterExt("@timestamp", timestamp);
            cmd.AddParameterExt("@timestampTicks", timestamp.Ticks);
            cmd.AddParameterExt("@serverTimestamp", now);
            cmd.AddParameterExt("@serverTimestampTicks", now.Ticks);
            cmd.ExecuteNonQuery();
            cmd.Parameters.Clear();
        }
    }
}
