/*
 * Lock handle over the node tree through which nodes are found, read, written, subscribed,
 * created, updated, linked, moved and deleted, and types deleted. Reads come in direct, Task and
 * callback forms; writes add a scheduled form. Transactions, access-level contexts and scheduled
 * actions are also started from it.
 */
using Codabix.Collections.Specialized;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Codabix
{
    public interface ICodabixNodeLock : IDisposable
    {
        CodabixNodeLockMode Mode { get; }
        ICodabixNode RootNode { get; }
        bool ScheduleActionRequired { get; }
        bool ScheduleActionRequiredForWritingValues { get; }
        ICodabixNodeLockTransaction CurrentTransaction { get; }

        /// <summary>
        /// By default FindNode follows virtual links; pass other options to change the lookup.
        /// </summary>
        ICodabixNode FindNode(CodabixNodeQueryIdentifier identifier, CodabixFindNodeOptions options = CodabixFindNodeOptions.FollowVirtualLinks);
        IReadOnlyList<CodabixNodeValue> ReadNodeValues(IEnumerable<ICodabixNode> nodes, int? maxAge);
        Task<IReadOnlyList<CodabixNodeValue>> ReadNodeValuesAsync(IEnumerable<ICodabixNode> nodes, int? maxAge);
        void ReadNodeValuesWithCallback(IEnumerable<ICodabixNode> nodes, int? maxAge, CodabixReadValuesCompletedDelegate callback);
        /// <summary>
        /// Write results are a list of nullable statuses, the same shape the write callback
        /// receives.
        /// </summary>
        IReadOnlyList<CodabixNodeValueStatus?> WriteNodeValues(IEnumerable<CodabixWriteNodeValueTuple> values);
        IReadOnlyList<CodabixNodeValueStatus?> WriteNodeValues(params CodabixWriteNodeValueTuple[] values);
        Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteNodeValuesAsync(IEnumerable<CodabixWriteNodeValueTuple> values);
        Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteNodeValuesAsync(params CodabixWriteNodeValueTuple[] values);
        void WriteNodeValuesWithCallback(IEnumerable<CodabixWriteNodeValueTuple> values, CodabixWriteValuesCompletedDelegate callback);
        /// <summary>
        /// Only this scheduled overload takes a write mode, defaulting to Normal; the params
        /// overload takes no mode.
        /// </summary>
        void WriteNodeValuesScheduled(IEnumerable<CodabixWriteNodeValueTuple> values, CodabixWriteNodeValueMode writeMode = CodabixWriteNodeValueMode.Normal);
        void WriteNodeValuesScheduled(params CodabixWriteNodeValueTuple[] values);
        /// <summary>
        /// Interval defaults to null and forceUpdate to false; the returned subscription is what
        /// UnsubscribeNodes takes back.
        /// </summary>
        ICodabixNodeSubscription SubscribeNodes(IEnumerable<ICodabixNode> nodes, int? interval = null, bool forceUpdate = false);
        void UnsubscribeNodes(ICodabixNodeSubscription subscription);
        ICodabixNode CreateNode(CodabixNodeStructure structure);
        void UpdateNode(CodabixNodeQueryIdentifier id, CodabixNodeStructure structure);
        CodabixDeleteNodeResult DeleteNode(CodabixNodeQueryIdentifier id);
        void DeleteType(CodabixType type);
        void LinkNode(CodabixNodeQueryIdentifier nodeId, CodabixNodeQueryIdentifier destinationNodeId);
        /// <summary>
        /// One overload moves nodes by an integer direction, the other places them before a given
        /// node.
        /// </summary>
        void MoveNodes(IEnumerable<ICodabixNode> nodes, int direction);
        void MoveNodes(IEnumerable<ICodabixNode> nodes, ICodabixNode beforeNode);
        ICodabixNodeLockAccessLevelContext EnterAccessLevel(CodabixNodeLockAccessLevel accessLevel);
        /// <summary>
        /// Input and output arguments are separate lists; the sync form takes an optional
        /// Action&lt;Exception&gt; callback while the async form returns a Task.
        /// </summary>
        void ExecuteNodeCommands(CodabixNodeQueryIdentifier nodeIdentifier, 
            IEnumerable<CodabixNodeArgument> inputArguments, IEnumerable<CodabixNodeArgument> outputArguments, Action<Exception> callback = null);
        Task ExecuteNodeCommandsAsync(CodabixNodeQueryIdentifier nodeIdentifier, IEnumerable<CodabixNodeArgument> inputArguments, IEnumerable<CodabixNodeArgument> outputArguments);
        ICodabixNodeLockTransaction BeginTransaction();
        void ScheduleAction(Action action, bool outsideTransaction = false);
    }
}
