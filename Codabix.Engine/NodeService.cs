/*
 * Exposes node operations by forwarding them to the node store. Event subscriptions are registered
 * there at write access level, and history reads pass straight through. A single scheduled write
 * goes to the core path as a one-element array. A batch is materialized at most once, and an empty
 * batch never reaches the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Codabix;

internal sealed partial class NodeService : ICodabixNodeService, ICodabixService
{
    public event Codabix.EventHandler<ICodabixNodeService, CodabixNodeChangedEventArgs> NodeChanged
    {
        // The handler is kept by the node store, tagged with write access, so this class holds no
        // delegate of its own.
        add { this.nodeStore.AddEventHandler(value, CodabixNodeLockAccessLevel.Write); }
        remove { this.nodeStore.RemoveEventHandler(value, CodabixNodeLockAccessLevel.Write); }
    }

    public event Codabix.EventHandler<ICodabixNodeService, CodabixNodeChangeCompletedEventArgs> NodeChangeCompleted
    {
        add { this.nodeStore.AddEventHandler(value, CodabixNodeLockAccessLevel.Write); }
        remove { this.nodeStore.RemoveEventHandler(value, CodabixNodeLockAccessLevel.Write); }
    }

    public IEnumerable<CodabixStoredNodeValue> ReadNodeHistoryValues(ICodabixNode node, DateTime? startTime = null, DateTime? endTime = null, int? maxCount = null)
    {
        // Null bounds and a null count are passed as is, and the trailing flag is fixed to false.
        return this.nodeStore.ReadHistoryValues(node, startTime, endTime, maxCount, false);
    }

    public void WriteNodeValueScheduled(ICodabixNode node, CodabixNodeValue value)
    {
        this.WriteNodeValuesScheduledCore(new CodabixWriteNodeValueTuple[] { new CodabixWriteNodeValueTuple(node, value) });
    }

    public void WriteNodeValuesScheduled(IEnumerable<CodabixWriteNodeValueTuple> valueTuples)
    {
        if (valueTuples == null)
        {
            throw new ArgumentNullException(nameof(valueTuples));
        }

        // Reuses the caller's collection when it already is an IReadOnlyList, such as an array or
        // List<T>. Otherwise ToList enumerates it once, so a lazy query isn't re-run. Example: a
        // Select over three items becomes a new three-element list.
        IReadOnlyList<CodabixWriteNodeValueTuple> valueTuples2 = valueTuples as IReadOnlyList<CodabixWriteNodeValueTuple>;

        if (!(valueTuples is IReadOnlyList<CodabixWriteNodeValueTuple>))
        {
            valueTuples2 = valueTuples.ToList();
        }

        // An empty batch returns without calling the store.
        if (valueTuples2.Count > 0)
        {
            // Passes null and the default write mode.
            this.nodeStore.WriteValuesScheduled(valueTuples2, null, default(CodabixWriteNodeValueMode));
        }
    }

    internal async Task<ICodabixNodeLock> LockNodeForWriteAsync(ICodabixNode node)
    {
        // Same as LockNodeAsync, with the access level fixed to write.
        return await this.LockNodeAsync(node, CodabixNodeLockAccessLevel.Write);
    }

    public CodabixType GetTypeByName(string name)
    {
        return this.nodeStore.GetTypeByName(name);
    }

    public void PrepareNode(CodabixNodeStructure node, CodabixPrepareNodeOptions options, ICodabixNode blockRootNode = null)
    {
        this.PrepareNodeCore(node, options, blockRootNode, false);
    }

    public bool IsNodeNameEqual(string name1, string name2)
    {
        return TreeNode.IsNameEqual(name1, name2);
    }
}
