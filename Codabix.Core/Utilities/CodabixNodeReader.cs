/*
 * Forwards node reads to the writer given at construction. ReadValuesAsync and SubscriptionCreated
 * both pass the requested nodes to that writer's BindValues. Changes to a subscription and
 * removals from it are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Codabix.Core.Utilities
{
    internal sealed class CodabixNodeReader : Codabix.CodabixNodeReader
    {
        private readonly CodabixNodeWriter _parent;

        public CodabixNodeReader(CodabixNodeWriter parent)
        {
            this._parent = parent;
        }

        public override Task ReadValuesAsync(IReadOnlyList<ICodabixNode> nodes)
        {
            this._parent.BindValues(nodes);

            // The task is already complete when it is returned, so BindValues has run before the
            // caller awaits it.
            return Task.CompletedTask;
        }

        public override void SubscriptionCreated(IEnumerable<(ICodabixNode, int? monitoringInterval, bool useDeadband)> args)
        {
            // Only the node of each tuple is passed on; its monitoring interval and deadband flag
            // are dropped.
            this._parent.BindValues(args.Select(static x => x.Item1));
        }

        public override void SubscriptionModified(IEnumerable<(ICodabixNode, int? monitoringInterval, bool useDeadband)> args)
        {
            // Modified subscriptions need no action here.
            return;
        }

        public override void SubscriptionRemoved(IEnumerable<ICodabixNode> nodes)
        {
            return;
        }
    }
}
