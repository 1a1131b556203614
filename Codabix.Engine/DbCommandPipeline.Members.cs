using System.Data.Common;
using System.Globalization;
using Codabix;
using Codabix.Common;
using Codabix.Configuration;
using Lorvirix;

/// <summary>
/// The database writer of the node store. Its three worker threads:
/// <list type="bullet">
/// <item>WriteTask runs the batches of main-database commands (node rows, last values; see <see cref="Write(List{Action{DbCommand}}, long?, long?)"/>)
/// in order, at most commandsPerTransaction commands per transaction;</item>
/// <item>RequestTask writes the queued history values (<see cref="HistoryEntry"/>) to the history database, into HistoryValues or,
/// in <see cref="CodabixHistoryValueMode.TablePerNode"/> mode, into NodeHistoryValue_&lt;node id&gt; (created on first use);</item>
/// <item>ResponseTask answers <see cref="Flush"/> once everything queued before it is written.</item>
/// </list>
/// History values wait in memory up to <see cref="CodabixProjectSettings.HistoryBufferCapacity"/> values; a writer of more
/// waits until the history writer has caught up.
/// </summary>
internal sealed partial class DbCommandPipeline
{
    // the 4th element of a main-database batch marks a flush request (its single action signals the waiter)
    private const bool FlushMarker = true;

    private volatile bool stopping;
    private bool disposed;

    // flush requests: ticket -> waiter; the history writer reports the last ticket it has written through requestHmiReady
    private long nextFlushTicket;
    private long writtenFlushTicket;
    private readonly Queue<(long Ticket, ManualResetEventSlim Done)> flushWaiters = new();

    // node ids whose per-node history table exists (TablePerNode mode)
    private readonly HashSet<long> knownHistoryTables = new();

    public sealed partial class HistoryEntry
    {
        private long? valueType;

        /// <param name="nodeId">The node (uNode, or the per-node table).</param>
        /// <param name="category">The category of the value (uCategory).</param>
        /// <param name="status">The status of the value (uStatusCode, uStatusText).</param>
        /// <param name="timestamp">The time of the value (uTimestamp, uTimestampTicks).</param>
        /// <param name="storedTimestamp">The time the value was received (uServerTimestamp, uServerTimestampTicks).</param>
        /// <param name="sequence">The sequence number of the value (uSequence).</param>
        /// <param name="value">The value as text (uValue), null for a null value.</param>
        /// <param name="valueType">The id of the value's type (uValueType), null if unknown.</param>
        public HistoryEntry(long nodeId, CodabixNodeValueCategory category, CodabixNodeValueStatus status, DateTime timestamp, DateTime storedTimestamp,
            long sequence, string? value, long? valueType)
        {
            this.id = nodeId;
            this.category = category;
            this.status = status;
            this.timestamp = ToUtc(timestamp);
            this.storedTimestamp = ToUtc(storedTimestamp);
            this.sequence = sequence;
            this.value = value;
            this.valueType = valueType;
        }

        public long NodeId => id;

        public CodabixNodeValueCategory Category => category;

        public CodabixNodeValueStatus Status => status;

        public DateTime Timestamp => timestamp;

        public DateTime StoredTimestamp => storedTimestamp;

        public long Sequence => sequence;

        public string? Value => value;

        public long? ValueType => valueType;

        private static DateTime ToUtc(DateTime time) => time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);
    }

    /// <summary>Queues a batch of main-database commands (run in one transaction, in order).</summary>
    /// <param name="commands">The commands; each gets the writer's command (with its transaction).</param>
    /// <param name="rangeStart">The smallest node id created by the batch, if any.</param>
    /// <param name="rangeEnd">The largest node id created by the batch, if any.</param>
    public void Write(List<Action<DbCommand>> commands, long? rangeStart, long? rangeEnd)
    {
        if (commands.Count == 0)
        {
            return;
        }

        ThrowIfDisposed();
        canWrite.Wait();
        lock (syncRoot)
        {
            readWriteQueue.Enqueue((commands.ToArray(), rangeStart, rangeEnd, !FlushMarker));
        }

        writeReady.Release();
    }

    /// <summary>Queues history values that a newer value of the same node replaces while they wait (keyed by node id;
    /// the flag tells whether the value came from a device).</summary>
    public void Write(Dictionary<long, (HistoryEntry, bool)> updates)
    {
        if (updates.Count == 0)
        {
            return;
        }

        ThrowIfDisposed();
        lock (requestTaskCompletionSourceLock)
        {
            foreach (var (nodeId, (entry, fromDevice)) in updates)
            {
                (fromDevice ? requestPlcWaitQueue : requestWaitQueue)[nodeId] = entry;
            }
        }

        requestReady.Release();
    }

    /// <summary>Queues history values to store.</summary>
    public void Write(List<HistoryEntry> inserts)
    {
        if (inserts.Count == 0)
        {
            return;
        }

        ThrowIfDisposed();
        foreach (var entry in inserts)
        {
            // wait while the buffer is full (the history writer releases a place for each value it has written); the
            // history writer is woken first, to take the values queued so far
            if (!requestPlcReady.Wait(0))
            {
                requestReady.Release();
                requestPlcReady.Wait();
            }

            lock (requestTaskCompletionSourceLock)
            {
                requestQueue.Enqueue((entry, false));
            }
        }

        requestReady.Release();
    }

    /// <summary>Returns once the commands and history values queued so far are written.</summary>
    public void Flush()
    {
        if (disposed || stopping)
        {
            return;
        }

        using var commandsDone = new ManualResetEventSlim();
        canWrite.Wait();
        lock (syncRoot)
        {
            readWriteQueue.Enqueue((new Action<DbCommand>[] { _ => commandsDone.Set() }, null, null, FlushMarker));
        }

        writeReady.Release();

        using var historyDone = new ManualResetEventSlim();
        lock (requestTaskCompletionSourceLock)
        {
            var ticket = ++nextFlushTicket;
            flushWaiters.Enqueue((ticket, historyDone));
            // a marker in the history queue: the history writer reports the ticket once everything before it is written
            requestQueue.Enqueue((new HistoryEntry(ticket, CodabixNodeValueCategory.None, default, DateTime.UtcNow, DateTime.UtcNow, 0, null, null), true));
        }

        requestReady.Release();

        WaitUnlessStopped(commandsDone, writeTask);
        WaitUnlessStopped(historyDone, requestTask);
    }

    private void WaitUnlessStopped(ManualResetEventSlim done, Thread worker)
    {
        while (!done.Wait(1000))
        {
            if (!worker.IsAlive)
            {
                return;
            }
        }
    }

    private void ThrowIfDisposed()
    {
        if (disposed)
        {
            throw new ObjectDisposedException(nameof(DbCommandPipeline));
        }
    }

    private void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        // the workers write what is queued, then end
        stopping = true;
        writeReady.Release();
        requestReady.Release();
        requestHmiReady.Release();
        if (disposing)
        {
            writeTask.Join();
            requestTask.Join();
            responseTask.Join();
        }

        disposed = true;
    }

    #region Main database

    private void WriteTask()
    {
        DbConnection? conn = null;
        try
        {
            while (true)
            {
                if (!stopping)
                {
                    writeReady.Wait();
                }

                var batches = new List<(IReadOnlyList<Action<DbCommand>>, long?, long?, bool)>();
                lock (syncRoot)
                {
                    while (readWriteQueue.Count > 0)
                    {
                        batches.Add(readWriteQueue.Dequeue());
                    }
                }

                if (batches.Count == 0)
                {
                    if (stopping)
                    {
                        return;
                    }

                    continue;
                }

                RunBatches(ref conn, batches);
                canWrite.Release(batches.Count);
            }
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            onWriterTaskTermination?.Invoke(ex);
        }
        finally
        {
            conn?.Dispose();
        }
    }

    private void RunBatches(ref DbConnection? conn, List<(IReadOnlyList<Action<DbCommand>> Commands, long? RangeStart, long? RangeEnd, bool IsFlushMarker)> batches)
    {
        int index = 0;
        while (index < batches.Count)
        {
            if (batches[index].IsFlushMarker)
            {
                batches[index].Commands[0](null!);
                index++;
                continue;
            }

            // the batches up to the next flush marker, cut into transactions of at most commandsPerTransaction commands
            // (a batch is never split)
            int end = index;
            int count = 0;
            do
            {
                count += batches[end].Commands.Count;
                end++;
            }
            while (end < batches.Count && !batches[end].IsFlushMarker && count + batches[end].Commands.Count <= commandsPerTransaction);

            try
            {
                conn ??= Database.OpenDbConnection(DatabaseKind.Main);
                using var tx = conn.BeginTransactionExt();
                try
                {
                    using var cmd = conn.CreateCommand();
                    cmd.Transaction = tx;
                    for (int i = index; i < end; i++)
                    {
                        foreach (var command in batches[i].Commands)
                        {
                            cmd.Parameters.Clear();
                            command(cmd);
                        }
                    }

                    tx.Commit();
                }
                catch
                {
                    tx.RollbackIgnoreException();
                    throw;
                }
            }
            catch (Exception ex) when (ex is DbException or InvalidOperationException)
            {
                long? first = null, last = null;
                for (int i = index; i < end; i++)
                {
                    first = batches[i].RangeStart is { } s ? Math.Min(first ?? s, s) : first;
                    last = batches[i].RangeEnd is { } e ? Math.Max(last ?? e, e) : last;
                }

                CodabixRuntimeLog.LogError("The node store could not write " + count.ToString(CultureInfo.InvariantCulture) + " database commands" +
                    (first.HasValue ? " (new nodes " + first.Value.ToString(CultureInfo.InvariantCulture) + " to " + last!.Value.ToString(CultureInfo.InvariantCulture) + ")" : string.Empty) +
                    ": " + ex.Message);
                conn?.Dispose();
                conn = null;
            }

            index = end;
        }
    }

    #endregion

    #region History database

    private void RequestTask()
    {
        DbConnection? conn = null;
        try
        {
            while (true)
            {
                if (!stopping)
                {
                    requestReady.Wait();
                }

                var entries = new List<(HistoryEntry Entry, bool IsFlushMarker)>();
                int buffered = 0;
                lock (requestTaskCompletionSourceLock)
                {
                    while (requestQueue.Count > 0)
                    {
                        var item = requestQueue.Dequeue();
                        entries.Add(item);
                        if (!item.Item2)
                        {
                            buffered++;
                        }
                    }

                    foreach (var waiting in requestWaitQueue.Values.Concat(requestPlcWaitQueue.Values))
                    {
                        entries.Add((waiting, false));
                    }

                    requestWaitQueue.Clear();
                    requestPlcWaitQueue.Clear();
                }

                if (entries.Count == 0)
                {
                    if (stopping)
                    {
                        return;
                    }

                    continue;
                }

                long? flushTicket = null;
                var values = new List<HistoryEntry>(entries.Count);
                foreach (var (entry, isFlushMarker) in entries)
                {
                    if (isFlushMarker)
                    {
                        flushTicket = entry.NodeId;
                    }
                    else
                    {
                        values.Add(entry);
                    }
                }

                if (values.Count > 0)
                {
                    WriteHistoryValues(ref conn, values);
                }

                if (buffered > 0)
                {
                    requestPlcReady.Release(buffered);
                }

                if (flushTicket.HasValue)
                {
                    Interlocked.Exchange(ref writtenFlushTicket, flushTicket.Value);
                    requestHmiReady.Release();
                }
            }
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            onResponderTaskTermination?.Invoke(ex);
        }
        finally
        {
            conn?.Dispose();
        }
    }

    private void WriteHistoryValues(ref DbConnection? conn, List<HistoryEntry> values)
    {
        bool perNode = CodabixProjectSettings.Instance.HistoryValueMode == CodabixHistoryValueMode.TablePerNode;
        for (int start = 0; start < values.Count; start += commandsPerTransaction)
        {
            int end = Math.Min(values.Count, start + commandsPerTransaction);
            try
            {
                conn ??= Database.OpenDbConnection(DatabaseKind.History);
                using var cmd = conn.CreateCommand();
                if (perNode)
                {
                    // the tables are created outside of the transaction (DDL)
                    for (int i = start; i < end; i++)
                    {
                        long nodeId = values[i].NodeId;
                        if (!knownHistoryTables.Contains(nodeId))
                        {
                            Database.DeleteTypeRecords(cmd, nodeId);
                            knownHistoryTables.Add(nodeId);
                        }
                    }
                }

                using var tx = conn.BeginTransactionExt();
                try
                {
                    cmd.Transaction = tx;
                    for (int i = start; i < end; i++)
                    {
                        InsertHistoryValue(cmd, values[i], perNode);
                    }

                    tx.Commit();
                }
                catch
                {
                    tx.RollbackIgnoreException();
                    throw;
                }
            }
            catch (Exception ex) when (ex is DbException or InvalidOperationException)
            {
                CodabixRuntimeLog.LogError("The node store could not write " + (end - start).ToString(CultureInfo.InvariantCulture) + " history values: " + ex.Message);
                knownHistoryTables.Clear();
                conn?.Dispose();
                conn = null;
            }
        }
    }

    private static void InsertHistoryValue(DbCommand cmd, HistoryEntry entry, bool perNode)
    {
        cmd.Parameters.Clear();
        string columns = "uSequence, uCategory, uValueType, uValue, uStatusCode, uStatusText, uTimestamp, uTimestampTicks, uServerTimestamp, uServerTimestampTicks, " +
                         "uModifiedBy, uModifiedAt, uCreatedBy, uCreatedAt";
        string values = "@Sequence, @Category, @ValueType, @Value, @StatusCode, @StatusText, @Timestamp, @TimestampTicks, @ServerTimestamp, @ServerTimestampTicks, " +
                        "@User, @Now, @User, @Now";
        if (perNode)
        {
            cmd.CommandText = "INSERT INTO " + Database.QuoteIdentifier(Database.PerNodeHistoryValueTablePrefix + entry.NodeId.ToString(CultureInfo.InvariantCulture)) +
                              " (" + columns + ") VALUES (" + values + ");";
        }
        else
        {
            cmd.CommandText = "INSERT INTO \"HistoryValues\" (uNode, " + columns + ") VALUES (@Node, " + values + ");";
            cmd.AddParameterExt("@Node", entry.NodeId);
        }

        var now = DateTime.UtcNow;
        cmd.AddParameterExt("@Sequence", entry.Sequence);
        cmd.AddParameterExt("@Category", (int)entry.Category);
        cmd.AddParameterExt("@ValueType", entry.ValueType ?? 0L);
        cmd.AddParameterExt("@Value", entry.Value ?? string.Empty);
        cmd.AddParameterExt("@StatusCode", (int)entry.Status.StatusCode);
        cmd.AddParameterExt("@StatusText", (object?)entry.Status.StatusText ?? DBNull.Value);
        cmd.AddParameterExt("@Timestamp", entry.Timestamp);
        cmd.AddParameterExt("@TimestampTicks", entry.Timestamp.Ticks);
        cmd.AddParameterExt("@ServerTimestamp", entry.StoredTimestamp);
        cmd.AddParameterExt("@ServerTimestampTicks", entry.StoredTimestamp.Ticks);
        cmd.AddParameterExt("@User", Database.SystemUserId);
        cmd.AddParameterExt("@Now", now);
        cmd.ExecuteNonQuery();
    }

    private void ResponseTask()
    {
        try
        {
            while (true)
            {
                requestHmiReady.Wait();
                long written = Interlocked.Read(ref writtenFlushTicket);
                lock (requestTaskCompletionSourceLock)
                {
                    while (flushWaiters.Count > 0 && (flushWaiters.Peek().Ticket <= written || (stopping && !requestTask.IsAlive)))
                    {
                        flushWaiters.Dequeue().Done.Set();
                    }
                }

                if (stopping && !requestTask.IsAlive)
                {
                    return;
                }

                if (stopping)
                {
                    // wait for the history writer to end, then answer the remaining waiters
                    requestTask.Join();
                    requestHmiReady.Release();
                }
            }
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            onResponderTaskTermination?.Invoke(ex);
        }
    }

    #endregion
}
