using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Codabix.Threading;
using Lorvirix;

/// <summary>
/// Node values: writing (directly or through the node writers of devices), the value change events, the last value
/// and history hand-off to the database, and the scheduled writes of the node service.
/// </summary>
internal sealed partial class NodeStore
{
    private static long historySequence = DateTime.UtcNow.Ticks;

    private static readonly CodabixNodeValueStatus GoodStatus = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Good, null);

    #region Writing values

    /// <summary>
    /// Writes node values under the lock. With a <paramref name="callback"/> (WriteNodeValues and its variants) the values
    /// go through the node writers of the nodes (devices), lowest level first; a node no writer handles gets the value
    /// directly; the callback gets one status per value. Without a callback (WriteNodeValuesScheduled) the values are
    /// stored directly (this is how devices and readers deliver values).
    /// </summary>
    internal void WriteValues(IReadOnlyList<CodabixWriteNodeValueTuple> values, Action<IReadOnlyList<CodabixNodeValueStatus?>> callback, CodabixWriteNodeValueMode mode)
    {
        Guard.DenyNull(values, nameof(values), false);
        var session = RequireSession();
        if (IsInEventHandler() && !CanWriteInEventHandler())
        {
            // inside a value change handler: write once the handlers have returned
            session.EnqueueScheduledAction(() => WriteValues(values, callback, mode), session.GetAccessLevel(), false);
            return;
        }

        var results = new CodabixNodeValueStatus?[values.Count];
        var errors = new List<CodabixWriteNodeValueException.Entry>();
        var direct = new List<(int Index, TreeNode Node, CodabixNodeValue Value, CodabixWriteNodeValueTuple Tuple)>();
        var viaWriters = new List<(int Index, TreeNode Node, CodabixNodeValue Value, CodabixWriteNodeValueTuple Tuple)>();
        bool fromDevice = callback == null || mode == CodabixWriteNodeValueMode.FromDevice;

        for (int i = 0; i < values.Count; i++)
        {
            var tuple = values[i];
            try
            {
                var node = NodeResolver.GetTreeNode(tuple.Node);
                if (!ContainsNode(node))
                {
                    throw new ArgumentException("The node " + tuple.Node + " is not part of the node tree.");
                }

                node = node.ResolveLink();
                if (node.GetNodeType().IsFolderNode() || node.GetNodeType() == CodabixNodeType.Method)
                {
                    throw new ArgumentException("The node " + node + " of type " + node.GetNodeType() + " cannot hold a value.");
                }

                if (!fromDevice && !node.GetOperationAccess().IsSet(CodabixNodeOperationAccess.WriteNodeValue))
                {
                    throw new UnauthorizedAccessException("The value of the node " + node + " must not be written.");
                }

                var value = PrepareValue(node, tuple.Value, fromDevice);
                if (!fromDevice && node.GetWriters().Count > 0 && mode != CodabixWriteNodeValueMode.Direct)
                {
                    viaWriters.Add((i, node, value, tuple));
                }
                else
                {
                    direct.Add((i, node, value, tuple));
                }
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                errors.Add(new CodabixWriteNodeValueException.Entry(i, ex));
                results[i] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
            }
        }

        if (errors.Count > 0 && mode == CodabixWriteNodeValueMode.ThrowOnError)
        {
            throw new CodabixWriteNodeValueException("Values could not be written to " + errors.Count + " node(s).", errors);
        }

        if (direct.Count > 0)
        {
            session.RunInTransaction(() =>
            {
                foreach (var entry in direct)
                {
                    StoreValue(session, entry.Node, entry.Value, entry.Tuple, mode);
                    results[entry.Index] = GoodStatus;
                }
            });
        }

        if (viaWriters.Count == 0)
        {
            callback?.Invoke(results);
            return;
        }

        foreach (var entry in viaWriters)
        {
            entry.Node.BeginDeviceWrite();
        }

        var writersTask = RunDetached(() => WriteThroughWritersAsync(viaWriters, results, mode));

        writersTask.ContinueWith(task =>
        {
            if (task.Exception != null)
            {
                CodabixRuntimeLog.LogError("Writing node values failed: " + task.Exception.GetBaseException());
            }

            try
            {
                callback?.Invoke(results);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                CodabixRuntimeLog.LogError("A write completion callback failed: " + ex);
            }
        }, TaskScheduler.Default);
    }

    private async Task WriteThroughWritersAsync(List<(int Index, TreeNode Node, CodabixNodeValue Value, CodabixWriteNodeValueTuple Tuple)> entries,
        CodabixNodeValueStatus?[] results, CodabixWriteNodeValueMode mode)
    {
        var chains = entries.Select(e => e.Node.GetWriters().OrderBy(static w => w.Level).Select(static w => w.Writer).ToArray()).ToArray();
        var positions = new int[entries.Count];
        var done = new bool[entries.Count];
        try
        {
            for (; ; )
            {
                var groups = new Dictionary<ICodabixNodeWriter, List<int>>();
                for (int i = 0; i < entries.Count; i++)
                {
                    if (done[i] || positions[i] >= chains[i].Length)
                    {
                        continue;
                    }

                    var writer = chains[i][positions[i]];
                    if (!groups.TryGetValue(writer, out var list))
                    {
                        groups.Add(writer, list = new List<int>());
                    }

                    list.Add(i);
                }

                if (groups.Count == 0)
                {
                    break;
                }

                foreach (var (writer, list) in groups)
                {
                    IReadOnlyList<bool> selected;
                    try
                    {
                        selected = writer.SelectNodesToHandle(list.Select(i => (ICodabixNode)entries[i].Node).ToArray());
                    }
                    catch (Exception ex) when (ex.CanCatch())
                    {
                        selected = list.Select(static _ => true).ToArray();
                        CodabixRuntimeLog.LogWarning("A node writer failed to select its nodes: " + ex.Message);
                    }

                    var handled = new List<int>();
                    for (int k = 0; k < list.Count; k++)
                    {
                        if (k < selected.Count && selected[k])
                        {
                            handled.Add(list[k]);
                        }
                        else
                        {
                            positions[list[k]]++;
                        }
                    }

                    if (handled.Count == 0)
                    {
                        continue;
                    }

                    IReadOnlyList<CodabixNodeValueStatus?> statuses;
                    try
                    {
                        // a writer gets the value with its type (the node's, when the value has none of its own)
                        statuses = await writer.WriteValuesAsync(handled.Select(i => new CodabixWriteNodeValueTuple(entries[i].Node,
                            entries[i].Value.ValueType != null ? entries[i].Value : new CodabixNodeValue(entries[i].Value.Value, entries[i].Node.ValueType, entries[i].Value.Status, entries[i].Value.Timestamp),
                            entries[i].Tuple.Source, entries[i].Tuple.ActualValueWriteOption, entries[i].Tuple.HistoryValueWriteOption)).ToArray());
                    }
                    catch (Exception ex) when (ex.CanCatch())
                    {
                        statuses = handled.Select(_ => (CodabixNodeValueStatus?)new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message)).ToArray();
                    }

                    for (int k = 0; k < handled.Count; k++)
                    {
                        var index = handled[k];
                        var status = statuses != null && k < statuses.Count ? statuses[k] : null;
                        if (status != null)
                        {
                            results[entries[index].Index] = status;
                            done[index] = true;
                        }
                        else
                        {
                            positions[index]++;
                        }
                    }
                }
            }

            // the end of the writer chain: the engine keeps the value itself
            var rest = Enumerable.Range(0, entries.Count).Where(i => !done[i]).ToList();
            if (rest.Count > 0 && !isDisposed)
            {
                PrepareFlow();
                using (var nodeLock = await EnterLockAsync(CodabixNodeLockMode.Write, CodabixNodeLockAccessLevel.System))
                {
                    var session = (NodeLockSession)nodeLock;
                    session.RunInTransaction(() =>
                    {
                        foreach (var i in rest)
                        {
                            if (ContainsNode(entries[i].Node))
                            {
                                StoreValue(session, entries[i].Node, entries[i].Value, entries[i].Tuple, mode);
                                results[entries[i].Index] = GoodStatus;
                            }
                            else
                            {
                                results[entries[i].Index] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, "The node has been removed.");
                            }
                        }
                    });
                }
            }
        }
        finally
        {
            foreach (var entry in entries)
            {
                entry.Node.EndDeviceWrite();
            }
        }
    }

    /// <summary>Runs work on the thread pool without the execution flow of the caller (it does not share the caller's lock).</summary>
    internal static Task RunDetached(Func<Task> work)
    {
        if (ExecutionContext.IsFlowSuppressed())
        {
            return Task.Run(work);
        }

        using (ExecutionContext.SuppressFlow())
        {
            return Task.Run(work);
        }
    }

    /// <summary>Converts a written value to the value type of the node (through the node's value converters).</summary>
    private CodabixNodeValue PrepareValue(TreeNode node, CodabixNodeValue value, bool fromDevice)
    {
        Guard.DenyNull(value, nameof(value), false);
        foreach (var converter in node.GetValueConverters())
        {
            value = converter.Converter.Convert(value, fromDevice) ?? value;
        }

        var type = node.GetValueType();
        object raw = value.Value;
        if (raw != null && type != null && type.TypeCode != CodabixTypeCode.Null && !type.IsStruct)
        {
            if (type.IsArray)
            {
                // an array node's value is a CodabixArray<T> (as CodabixSerializer stores and reads it); its items are converted
                var items = CodabixConvert.ToList((System.Collections.IEnumerable)raw, type.TypeCode);
                var array = Array.CreateInstance(CodabixType.GetUnderlyingType(type.TypeCode, false), items.Count);
                items.CopyTo(array, 0);
                raw = Activator.CreateInstance(typeof(CodabixArray<>).MakeGenericType(array.GetType().GetElementType()!), array);
            }
            else
                raw = CodabixConvert.ChangeType(raw, type);
            if (!fromDevice && raw is IConvertible && type.IsNumeric)
            {
                var number = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
                if ((node.MinValue.HasValue && number < node.MinValue.Value) || (node.MaxValue.HasValue && number > node.MaxValue.Value))
                {
                    throw new ArgumentOutOfRangeException(nameof(value), number, "The value is outside the range of the node " + node + ".");
                }
            }
        }

        if (ReferenceEquals(raw, value.Value) && (value.ValueType == null || value.ValueType == type))
        {
            return value;
        }

        return new CodabixNodeValue(raw, value.ValueType != null ? type : null, value.Status, value.Timestamp);
    }

    /// <summary>
    /// Sets the value of a node in the current transaction: raises the value events, records the change (undone on
    /// rollback) and hands the last value and a history value (per the node's history options) to the database.
    /// </summary>
    internal void StoreValue(NodeLockSession session, TreeNode node, CodabixNodeValue value, CodabixWriteNodeValueTuple tuple, CodabixWriteNodeValueMode mode)
    {
        var transaction = session.Transaction ?? throw new InvalidOperationException("No transaction is active.");
        var oldValue = node.GetStoredValue();
        bool isValueChanged = !CodabixNodeValue.AreNodeValuesEqual(oldValue, value);

        if (tuple.ActualValueWriteOption != CodabixWriteNodeValueOption.Exclude)
        {
            node.SetCurrentValue(value);
            transaction.AddUndo(() => node.SetCurrentValue(oldValue));
            transaction.MarkChanged(node);
            transaction.SetLastValue(node, value, mode != CodabixWriteNodeValueMode.Normal);
        }

        if (ShouldWriteHistory(node, oldValue, value, isValueChanged, tuple.HistoryValueWriteOption))
        {
            transaction.AddHistoryValue(CreateHistoryEntry(node, value), mode != CodabixWriteNodeValueMode.Normal);
            node.LastHistoryTimestamp = value.Timestamp;
            node.LastValueChange = (oldValue, value, ToDouble(value.Value));
        }

        if (tuple.ActualValueWriteOption == CodabixWriteNodeValueOption.Exclude)
        {
            return;
        }

        var change = new CodabixNodeValueChange(node, oldValue, value);
        transaction.GetChanges().Add(change);
        node.RaiseValueChanged(new CodabixNodeValueChangedEventArgs(session, oldValue, value, isValueChanged));
        RaiseNodeChanged(change);
    }

    private static bool ShouldWriteHistory(TreeNode node, CodabixNodeValue oldValue, CodabixNodeValue value, bool isValueChanged, CodabixWriteNodeValueOption option)
    {
        if (option == CodabixWriteNodeValueOption.Exclude)
        {
            return false;
        }

        if (option == CodabixWriteNodeValueOption.Include)
        {
            return true;
        }

        var options = node.HistoryOptions;
        if (!options.IsSet(CodabixNodeHistoryOptions.Active))
        {
            return false;
        }

        if (options.IsSet(CodabixNodeHistoryOptions.AllValues))
        {
            return true;
        }

        // with an interval (and without the value change option) the history is written by the interval updater
        if (node.HistoryInterval.HasValue && !options.IsSet(CodabixNodeHistoryOptions.ValueChange))
        {
            return false;
        }

        if (!isValueChanged)
        {
            return false;
        }

        var resolution = node.HistoryResolution;
        if (resolution.HasValue && resolution.Value > 0 && oldValue != null && oldValue.Status == value.Status)
        {
            var last = node.LastValueChange.Item3;
            var current = ToDouble(value.Value);
            if (last.HasValue && current.HasValue && Math.Abs(current.Value - last.Value) < resolution.Value)
            {
                return false;
            }
        }

        return true;
    }

    private static double? ToDouble(object value)
    {
        if (value is IConvertible convertible && value is not string && value is not DateTime)
        {
            try
            {
                return convertible.ToDouble(CultureInfo.InvariantCulture);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
            }
        }

        return null;
    }

    /// <summary>Gets the type under which a node value is stored.</summary>
    internal static CodabixType GetStorageType(TreeNode node, CodabixNodeValue value)
    {
        if (value?.Value == null)
        {
            return node.GetValueType() ?? CodabixTypes.Null;
        }

        var type = value.ValueType ?? node.GetValueType();
        if (type == null || type.TypeCode == CodabixTypeCode.Null)
        {
            type = CodabixType.GetType(value.Value.GetType()) ?? CodabixTypes.String;
        }

        return type;
    }

    /// <summary>Serializes a node value for the database (a null value is an empty text of the type Null).</summary>
    internal static string SerializeValue(TreeNode node, CodabixNodeValue value, out CodabixType type)
    {
        if (value?.Value == null)
        {
            type = CodabixTypes.Null;
            return string.Empty;
        }

        type = GetStorageType(node, value);

        try
        {
            return CodabixSerializer.Serialize(value.Value, type);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            type = CodabixTypes.String;
            return Convert.ToString(value.Value, CultureInfo.InvariantCulture);
        }
    }

    /// <summary>Deserializes a node value read from the database.</summary>
    internal CodabixNodeValue DeserializeValue(TreeNode node, string text, long? valueTypeId, int statusCode, string statusText, DateTime timestamp)
    {
        var type = GetTypeById(valueTypeId) ?? node.GetValueType() ?? CodabixTypes.String;
        object raw = null;
        if (text != null)
        {
            try
            {
                raw = CodabixSerializer.Deserialize(text, type);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                raw = text;
            }
        }

        return new CodabixNodeValue(raw, null, new CodabixNodeValueStatus((CodabixNodeValueStatusCode)statusCode, statusText), timestamp);
    }

    /// <summary>
    /// Creates the history record of a node value; the database writer (<see cref="DbCommandPipeline"/>) stores it as a row
    /// of the history table (HistoryValues, or NodeHistoryValue_&lt;node id&gt; in the table-per-node mode):
    /// HistoryEntry(node id, category, status (uStatusCode/uStatusText), value timestamp (uTimestamp/uTimestampTicks),
    /// time it was received (uServerTimestamp/uServerTimestampTicks), sequence number, value serialized with
    /// <see cref="CodabixSerializer"/> (uValue, null for a null value), value type id (uValueType)).
    /// </summary>
    internal DbCommandPipeline.HistoryEntry CreateHistoryEntry(TreeNode node, CodabixNodeValue value)
    {
        var text = SerializeValue(node, value, out var type);
#pragma warning disable CS0612, CS0618
        var category = value.Category;
#pragma warning restore CS0612, CS0618
        return new DbCommandPipeline.HistoryEntry(node.GetLocalId()!.Value, category, value.Status, value.Timestamp, DateTime.UtcNow,
            Interlocked.Increment(ref historySequence), text, type?.Identifier);
    }

    #endregion

    #region Scheduled writes (node service, without a lock)

    /// <summary>Queues values to be stored by the worker of the store (or stores them at once if this flow holds the lock).</summary>
    internal void WriteValuesScheduled(IReadOnlyList<CodabixWriteNodeValueTuple> values, Action<IReadOnlyList<CodabixNodeValueStatus?>> callback, CodabixWriteNodeValueMode mode)
    {
        var session = GetCurrentLockSession();
        if (session != null && ReferenceEquals(session.GetStore(), this) && !session.IsSuspended)
        {
            WriteValues(values, callback, mode);
            return;
        }

        ThrowIfDisposed();
        lock (scheduledWritesSync)
        {
            scheduledWrites.Enqueue((values, callback, mode));
        }

        workSignal?.Release();
    }

    private void ScheduledWritesWorker()
    {
        while (true)
        {
            workSignal.Wait();
            bool stop = !isRunning;

            var batches = new List<(IReadOnlyList<CodabixWriteNodeValueTuple> Values, Action<IReadOnlyList<CodabixNodeValueStatus?>> Callback, CodabixWriteNodeValueMode Mode)>();
            lock (scheduledWritesSync)
            {
                while (scheduledWrites.Count > 0)
                {
                    batches.Add(scheduledWrites.Dequeue());
                }
            }

            if (batches.Count > 0)
            {
                try
                {
                    PrepareFlow();
                    using (var nodeLock = EnterLock(CodabixNodeLockMode.Write, CodabixNodeLockAccessLevel.System))
                    {
                        foreach (var batch in batches)
                        {
                            try
                            {
                                WriteValues(batch.Values, batch.Callback, batch.Mode);
                            }
                            catch (Exception ex) when (ex.CanCatch())
                            {
                                CodabixRuntimeLog.LogWarning("Scheduled node values could not be written: " + ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    CodabixRuntimeLog.LogError("The node store worker failed: " + ex);
                }
            }

            if (stop)
            {
                return;
            }
        }
    }

    #endregion

    #region History

    /// <summary>Reads the stored history values of a node (oldest first, or newest first with <paramref name="descending"/>).</summary>
    internal IEnumerable<CodabixStoredNodeValue> ReadHistoryValues(ICodabixNode node, DateTime? startTime, DateTime? endTime, int? maxCount, bool descending)
    {
        var treeNode = NodeResolver.GetTreeNode(node);
        Guard.DenyNull(treeNode, nameof(node), false);
        treeNode = treeNode.ResolveLink();
        if (treeNode.GetLocalId() is not long nodeId)
        {
            return Array.Empty<CodabixStoredNodeValue>();
        }

        // values handed to the database writer but not yet written are written first (Flush returns once the
        // history values queued so far are in the database)
        systemdatenbank?.Flush();
        return QueryHistoryValues(treeNode, nodeId, startTime, endTime, maxCount, descending);
    }

    #endregion

    /// <summary>The last values of the nodes as they were last handed to the database (see <see cref="NodeLockTransaction"/>).</summary>
    internal sealed class NodeValueCache
    {
        private readonly NodeStore store;
        private readonly Dictionary<TreeNode, string> savedValues = new Dictionary<TreeNode, string>();

        public NodeValueCache(NodeStore store)
        {
            this.store = store;
        }

        /// <summary>Notes the values of the changed nodes of a committed transaction as saved.</summary>
        public void Save(IEnumerable<TreeNode> nodes)
        {
            lock (savedValues)
            {
                foreach (var node in nodes)
                {
                    if (node.IsDetached())
                    {
                        savedValues.Remove(node);
                        continue;
                    }

                    var value = node.GetStoredValue();
                    savedValues[node] = value == null ? null : SerializeValue(node, value, out _);
                }
            }
        }

        /// <summary>Gets the value of the node as last saved (serialized), or null.</summary>
        public string GetSavedValue(TreeNode node)
        {
            lock (savedValues)
            {
                return savedValues.TryGetValue(node, out var value) ? value : null;
            }
        }
    }
}
