/*
 * Base for node readers that carry a fixed level and read values for lists of nodes
 * asynchronously; subscription hooks do nothing unless overridden. The shared Default instance has
 * level 0 and completes every read at once without touching the nodes.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Codabix;

public abstract class CodabixNodeReader : ICodabixNodeReader
{
    public static readonly CodabixNodeReader Default = new NullNodeReader();

    protected CodabixNodeReader()
        : this(0)
    {
    }

    protected CodabixNodeReader(int level) =>
        this.level = level;

    public int Level => this.level;

    public abstract Task ReadValuesAsync(IReadOnlyList<ICodabixNode> nodes);

    public virtual void SubscriptionCreated(IEnumerable<(ICodabixNode, int?, bool)> nodeTuples) { }

    public virtual void SubscriptionModified(IEnumerable<(ICodabixNode, int?, bool)> nodeTuples)
    {
        // Removes the old subscriptions before creating them again, so overriding only the create
        // and remove hooks also covers modification; nodeTuples is enumerated twice.
        this.SubscriptionRemoved(nodeTuples.Select(n => n.Item1));
        this.SubscriptionCreated(nodeTuples);
    }

    public virtual void SubscriptionRemoved(IEnumerable<ICodabixNode> nodes) { }

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly int level;

    private sealed class NullNodeReader : CodabixNodeReader
    {
        public NullNodeReader()
            : base(0)
        {
        }

        public override Task ReadValuesAsync(IReadOnlyList<ICodabixNode> _) =>
            Task.CompletedTask;
    }
}
