using System;
using System.Collections.Generic;
using System.Data.Common;
using Codabix;

/// <summary>
/// What a transaction of a node lock session collects until it is committed: the database commands of the main
/// database (the node rows and the last values of the nodes, executed in order by <see cref="DbCommandPipeline"/>;
/// rangeStart/rangeEnd is the range of the node ids created in it), the history values for the database writer, the
/// undo actions and the node changes that the NodeChangeCompleted event reports.
/// <para>
/// The history values are handed to <see cref="DbCommandPipeline"/> per batch: <c>inserts</c> are the history values
/// to store (HistoryValues or NodeHistoryValue_&lt;id&gt;); <c>updates</c> would hold, keyed by node id, history values
/// that a newer value of the same node may replace while they wait (with the flag whether they came from a device);
/// the node store hands all its history values over as inserts.
/// </para>
/// </summary>
internal sealed partial class NodeLockTransaction
{
    private int transactionCaller;

    internal bool IsCompleted => committed || rolledBack || disposed;

    internal int GetTransactionCaller() => transactionCaller;

    internal void SetTransactionCaller(int value) => transactionCaller = value;

    internal NodeLockSession GetSession() => session;

    /// <summary>Gets the changes made in this transaction (reported by NodeChangeCompleted).</summary>
    internal List<CodabixNodeChange> GetChanges() => changes;

    internal bool HasChanges() => changes.Count > 0;

    internal IReadOnlyCollection<TreeNode> GetChangedNodes() => changedNodes;

    internal void AddCommand(Action<DbCommand> command)
    {
        (commandActions ??= new List<Action<DbCommand>>()).Add(command);
        changeCount++;
    }

    /// <summary>Notes a node id created in this transaction.</summary>
    internal void ExtendRange(long id)
    {
        rangeStart = rangeStart.HasValue ? Math.Min(rangeStart.Value, id) : id;
        rangeEnd = rangeEnd.HasValue ? Math.Max(rangeEnd.Value, id) : id;
    }

    internal void AddUndo(Action undo)
    {
        if (!NodeStore.IsRollingBack())
        {
            undoActions.Add(undo);
        }
    }

    internal void MarkChanged(TreeNode node) => changedNodes.Add(node);

    private (Dictionary<long, (DbCommandPipeline.HistoryEntry, bool)> Updates, List<DbCommandPipeline.HistoryEntry> Inserts) CurrentHistoryBatch()
    {
        historyBatches ??= new List<(Dictionary<long, (DbCommandPipeline.HistoryEntry, bool)>, List<DbCommandPipeline.HistoryEntry>)>();
        if (historyBatches.Count == 0)
        {
            historyBatches.Add((new Dictionary<long, (DbCommandPipeline.HistoryEntry, bool)>(), new List<DbCommandPipeline.HistoryEntry>()));
        }

        return historyBatches[historyBatches.Count - 1];
    }

    private Dictionary<TreeNode, NodeStore.LastValue> lastValues;

    /// <summary>Stores the new last value of a node (tNodeValue) when the transaction commits (one row write per node).</summary>
    internal void SetLastValue(TreeNode node, CodabixNodeValue value, bool fromDevice)
    {
        if (!node.IsValuePersistent || node.GetLocalId() is null)
        {
            return;
        }

        lastValues ??= new Dictionary<TreeNode, NodeStore.LastValue>();
        if (!lastValues.TryGetValue(node, out var holder))
        {
            holder = new NodeStore.LastValue(node.GetLocalId()!.Value);
            lastValues.Add(node, holder);
            AddCommand(holder.Write);
        }

        holder.Set(node, value);
    }

    /// <summary>Hands a history value to the database writer (when the transaction commits).</summary>
    internal void AddHistoryValue(DbCommandPipeline.HistoryEntry entry, bool fromDevice)
    {
        CurrentHistoryBatch().Inserts.Add(entry);
        changeCount++;
    }

    /// <summary>Forgets what was collected and detaches the transaction from its session.</summary>
    internal void ClearState()
    {
        commandActions = null;
        historyBatches = null;
        lastValues = null;
        rangeStart = null;
        rangeEnd = null;
        changeCount = 0;
        changedNodes.Clear();
        session.OnTransactionCompleted(this);
        completedAction?.Invoke();
    }

    /// <summary>Reports the changes of the transaction (NodeChangeCompleted) when the queued notifications are delivered.</summary>
    internal void RaiseCompleted(bool applied)
    {
        var reported = changes.ToArray();
        changes.Clear();
        var store = session.GetStore();
        NodeStore.GetEventDispatcher().Enqueue(() => store.RaiseChangeCompleted(session, reported, applied));
    }

    private void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        if (disposing && !committed && !rolledBack)
        {
            Rollback();
        }

        disposed = true;
        session.OnTransactionCompleted(this);
    }
}
