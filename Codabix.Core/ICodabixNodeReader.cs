/*
 * Node reader contract ranked by Level that reads values for a node list and is told of
 * subscriptions created, modified or removed, with interval and force-update per node.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Codabix
{
    public interface ICodabixNodeReader
    {
        int Level { get; }
        Task ReadValuesAsync(IReadOnlyList<ICodabixNode> nodes);
        void SubscriptionCreated(IEnumerable<(ICodabixNode Node, int? Interval, bool ForceUpdate)> nodeTuples);
        void SubscriptionModified(IEnumerable<(ICodabixNode Node, int? Interval, bool ForceUpdate)> nodeTuples);
        void SubscriptionRemoved(IEnumerable<ICodabixNode> nodes);
    }
}
