/*
 * Collects the database writes, history entries, changed nodes and undo actions of one node-lock
 * transaction, and ends it by Commit or Rollback. Commit hands the queued writes to the store's
 * command pipeline, saves the changed nodes to the node cache, then clears state and dispatches
 * events. Rollback runs the undo actions under write access while a static rolling-back flag is
 * set. Both refuse to run while any rollback is in progress.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Codabix;

internal sealed partial class NodeLockTransaction : ICodabixNodeLockTransaction, IDisposable
{
    private readonly NodeLockSession session;
    private readonly Action completedAction;
    private List<Action<DbCommand>> commandActions;
    /// <summary>
    /// Each batch is written with its updates first, then its inserts, in the order the batches
    /// were added.
    /// </summary>
    private List<(Dictionary<long, (DbCommandPipeline.HistoryEntry, bool)>, List<DbCommandPipeline.HistoryEntry>)> historyBatches;
    private long? rangeStart;
    private long? rangeEnd;
    private int changeCount;
    private bool committed;
    private bool rolledBack;
    private bool disposed;
    private readonly HashSet<TreeNode> changedNodes;
    private readonly List<CodabixNodeChange> changes;
    private readonly List<Action> undoActions = new List<Action>();

    public NodeLockTransaction(NodeLockSession session, Action completedAction)
    {
        this.session = session;
        this.completedAction = completedAction;
        this.changedNodes = new HashSet<TreeNode>();
        this.changes = new List<CodabixNodeChange>();
    }

    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    public void Commit()
    {
        if (NodeStore.IsRollingBack())
        {
            throw new InvalidOperationException("The transaction cannot be committed while a rollback is in progress.");
        }

        // A second Commit, or a Commit after Rollback, returns without doing anything.
        if (this.committed || this.rolledBack)
        {
            return;
        }

        if (this.commandActions != null)
        {
            this.session.GetStore().GetCommandPipeline().Write(this.commandActions, this.rangeStart, this.rangeEnd);
        }

        if (this.historyBatches != null)
        {
            foreach (var (updates, inserts) in this.historyBatches)
            {
                this.session.GetStore().GetCommandPipeline().Write(updates);
                this.session.GetStore().GetCommandPipeline().Write(inserts);
            }
        }

        this.session.GetStore().GetNodeCache().Save(this.GetChangedNodes());
        foreach (var node in this.GetChangedNodes())
        {
            node.CommitRemoval();
        }
        // committed is set only after all writes and saves complete. If one of them throws, the
        // transaction can still be rolled back.
        this.committed = true;
        this.undoActions.Clear();
        this.ClearState();

        if (this.HasChanges())
        {
            this.RaiseCompleted(true);
        }

        NodeStore.GetEventDispatcher().Dispatch(true);
    }

    public void Rollback()
    {
        if (NodeStore.IsRollingBack())
        {
            throw new InvalidOperationException("The transaction cannot be rolled back while a rollback is in progress.");
        }

        if (this.committed)
        {
            throw new InvalidOperationException("The transaction has already been committed.");
        }

        if (this.rolledBack)
        {
            return;
        }

        // Marked before undoing so that a repeated Rollback returns early, even if an undo action
        // throws.
        this.rolledBack = true;
        NodeStore.SetRollingBack(true);

        try
        {
            using (this.session.EnterAccessLevel(CodabixNodeLockAccessLevel.Write))
            {
                // Undo actions run newest first, so later changes are reverted before the ones
                // they built on.
                for (int index = this.undoActions.Count - 1; index >= 0; index--)
                {
                    this.undoActions[index].Invoke();
                }
            }
        }
        finally
        {
            // Cleared in finally so that a failing undo action cannot leave every later Commit and
            // Rollback throwing.
            NodeStore.SetRollingBack(false);
        }

        this.undoActions.Clear();
        this.ClearState();
        NodeStore.GetEventDispatcher().Dispatch(false);

        if (this.HasChanges())
        {
            this.RaiseCompleted(false);
        }

        NodeStore.GetEventDispatcher().Dispatch(true);
    }
}
