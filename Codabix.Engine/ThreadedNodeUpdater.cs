/*
 * Runs node updates on a dedicated thread for a node store. The constructor records a start
 * timestamp, creates the worker thread and a semaphore that starts at zero, then seeds the per-key
 * node sets from the store's current node collection, and only after that starts the thread.
 * Dispose follows the standard dispose pattern.
 */
using System.Collections.Generic;
using System.Threading;
using System;
using Codabix.Threading;
using Codabix.Threading.Utils;

internal sealed partial class ThreadedNodeUpdater : IDisposable
{
    private readonly NodeStore node;
    private readonly long timestampInit;
    private readonly Thread thread;
    private readonly SemaphoreSlim signal;
    private readonly Dictionary<int, HashSet<TreeNode>> nodes;
    private bool closed;
    
    public ThreadedNodeUpdater(NodeStore node)
    {
        this.node = node;
        this.timestampInit = CodabixTimeUtils.GetTimestampTicks(true);
        this.thread = CodabixTaskFactory.CreateThread(ThreadEntry);
        // Initial count zero, so a wait on it blocks until something releases it.
        this.signal = new SemaphoreSlim(0);
        this.nodes = new Dictionary<int, HashSet<TreeNode>>();

        {
            // Nodes are first copied into a list, and AddNodes then receives that whole list.
            List<TreeNode> nodesToAdd = new List<TreeNode>();
            
            void GetNodesToAdd(IEnumerable<TreeNode> nodes)
            {
                foreach (TreeNode node in nodes)
                {
                    nodesToAdd.Add(node);
                }
            }
            
            GetNodesToAdd((IEnumerable<TreeNode>)node.GetNodeCollectionProvider().GetNodes());

            AddNodes(nodesToAdd);
        }

        // Full fence so the fields set above are visible to the worker thread once it starts.
        Thread.MemoryBarrier();
        this.thread.Start();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
