/*
 * Central node service: raises node change events, caps name, display name, description and
 * location lengths, hands out locks, reads history, resolves types by name, schedules writes and
 * prepares node structures.
 */
using Codabix.Collections.Specialized;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Codabix
{
    public interface ICodabixNodeService : ICodabixService
    {
        event EventHandler<ICodabixNodeService, CodabixNodeChangedEventArgs> NodeChanged;
        event EventHandler<ICodabixNodeService, CodabixNodeChangeCompletedEventArgs> NodeChangeCompleted;

        Int32 MaxNodeNameLength { get; }
        Int32 MaxNodeDisplayNameLength { get; }
        Int32 MaxNodeDescriptionLength { get; }
        Int32 MaxNodeLocationLength { get; }

        ICodabixNodeLock CurrentNodeLock { get; }
        /// <summary>
        /// Both lock methods default to Read mode.
        /// </summary>
        ICodabixNodeLock EnterLock(CodabixNodeLockMode mode = CodabixNodeLockMode.Read);
        Task<ICodabixNodeLock> EnterLockAsync(CodabixNodeLockMode mode = CodabixNodeLockMode.Read);
        /// <summary>
        /// Start, end and count are optional and null by default.
        /// </summary>
        IEnumerable<CodabixStoredNodeValue> ReadNodeHistoryValues(ICodabixNode node, DateTime? startTime = null, DateTime? endTime = null, int? count = null);
        CodabixType GetTypeByName(String typeName);
        void WriteNodeValuesScheduled(IEnumerable<CodabixWriteNodeValueTuple> values);
        void WriteNodeValueScheduled(ICodabixNode node, CodabixNodeValue value);
        void PrepareNode(CodabixNodeStructure nodeStructure, CodabixPrepareNodeOptions options, ICodabixNode existingNode = null);

        /// <summary>
        /// Default implementation calls the three-argument overload with no options and no existing
        /// node.
        /// </summary>
        void PrepareNode(CodabixNodeStructure nodeStructure) => PrepareNode(nodeStructure, CodabixPrepareNodeOptions.None);
        Boolean IsNodeNameEqual(String a, String b);
    }
}
