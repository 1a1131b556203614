using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Codabix;
using Codabix.Threading.Utils;
using Lorvirix;

/// <summary>
/// Writes the history values of the nodes that keep their history at an interval (history options active with a
/// history interval): the nodes are grouped by interval, and each group's current values are stored when it is due.
/// </summary>
internal sealed partial class ThreadedNodeUpdater
{
    private readonly Dictionary<int, long> nextDue = new Dictionary<int, long>();

    /// <summary>Lets the process end without waiting for the thread (the store disposes it when it stops).</summary>
    internal void RunInBackground() => this.thread.IsBackground = true;

    private static bool IsIntervalNode(TreeNode node)
        => !node.IsDetached() && !node.GetNodeType().IsFolderNode() && node.HistoryOptions.IsSet(CodabixNodeHistoryOptions.Active)
           && node.HistoryInterval is int interval && interval > 0;

    private void AddNodes(List<TreeNode> nodesToAdd)
    {
        lock (this.nodes)
        {
            foreach (var node in nodesToAdd)
            {
                AddNodeCore(node);
            }
        }
    }

    private void AddNodeCore(TreeNode node)
    {
        if (!IsIntervalNode(node))
        {
            return;
        }

        int interval = node.HistoryInterval!.Value;
        if (!this.nodes.TryGetValue(interval, out var set))
        {
            this.nodes.Add(interval, set = new HashSet<TreeNode>());
            this.nextDue[interval] = CodabixTimeUtils.GetTimestampTicks(true) + interval * TimeSpan.TicksPerMillisecond;
        }

        set.Add(node);
    }

    /// <summary>Called when a node was created, changed or deleted: it joins or leaves its interval group.</summary>
    internal void OnNodeChanged(TreeNode node)
    {
        lock (this.nodes)
        {
            foreach (var (interval, set) in this.nodes.ToArray())
            {
                if (set.Remove(node) && set.Count == 0)
                {
                    this.nodes.Remove(interval);
                    this.nextDue.Remove(interval);
                }
            }

            AddNodeCore(node);
        }

        if (!this.closed)
        {
            try
            {
                this.signal.Release();
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }

    private void ThreadEntry()
    {
        while (!this.closed)
        {
            var due = new List<TreeNode>();
            long now = CodabixTimeUtils.GetTimestampTicks(true);
            long wait = 60000;
            lock (this.nodes)
            {
                foreach (var (interval, set) in this.nodes)
                {
                    long next = this.nextDue[interval];
                    if (next <= now)
                    {
                        due.AddRange(set);
                        next = now + interval * TimeSpan.TicksPerMillisecond;
                        this.nextDue[interval] = next;
                    }

                    wait = Math.Min(wait, Math.Max(0, (next - now) / TimeSpan.TicksPerMillisecond));
                }
            }

            if (due.Count > 0)
            {
                try
                {
                    this.node.WriteIntervalHistory(due);
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    CodabixRuntimeLog.LogWarning("Interval history values could not be written: " + ex.Message);
                }
            }

            this.signal.Wait((int)Math.Min(wait, int.MaxValue));
        }
    }

    private void Dispose(bool disposing)
    {
        if (this.closed)
        {
            return;
        }

        this.closed = true;
        this.signal.Release();
        if (disposing && Thread.CurrentThread != this.thread)
        {
            this.thread.Join();
        }
    }
}
