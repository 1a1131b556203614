using Lorvirix;

namespace Codabix.ComponentModel.Dataflow.Specialized;

/// <summary>
/// Represents requests from a <see cref="CodabixNodeDataFlowEngine"/>.
/// </summary>
public partial class CodabixNodeRequest
{
    /// <summary>
    /// Shared by every request kind and only changed through Interlocked, so concurrent callers
    /// never receive the same identifier.
    /// </summary>
    private static long Identifiers;

    private readonly long identifier;
    private readonly CancellationToken cancellationToken;

    /// <summary>
    /// Determines this request is canceled.
    /// </summary>
    public bool Cancel
        => Token.IsCancellationRequested;

    /// <summary>
    /// Gets the identifier of this request.
    /// </summary>
    public long Identifier
        => identifier;

    /// <summary>
    /// Gets the cancellation token of this request.
    /// </summary>
    public CancellationToken Token
        => cancellationToken;

    private protected CodabixNodeRequest(long identifier, CancellationToken cancellationToken)
    {
        this.identifier = identifier;
        this.cancellationToken = cancellationToken;
    }

    /// <summary>
    /// Returns 1 on the first call, then 2, 3 and so on; past long.MaxValue the increment wraps to
    /// long.MinValue.
    /// </summary>
    private static long NewIdentifier()
        => Interlocked.Increment(ref Identifiers);

    /// <summary>
    /// Represents an request for creating a new subscription.
    /// </summary>
    public class CreateSubscription : CodabixNodeRequest
    {
        /// <summary>
        /// The sequence is stored as given, not copied; a deferred query runs again each time Nodes
        /// is enumerated and reflects later changes to its source.
        /// </summary>
        private readonly IEnumerable<(ICodabixNode Node, int? Priority, bool Online)> nodes;

        internal CreateSubscription(long identifier, IEnumerable<(ICodabixNode Node, int? Priority, bool Online)> nodes, CancellationToken cancellationToken)
            : base(identifier, cancellationToken)
        {
            this.nodes = nodes;
        }

        /// <summary>
        /// Gets the nodes of the subscription to create.
        /// </summary>
        public IEnumerable<(ICodabixNode Node, int? Priority, bool Online)> Nodes
            => nodes;
    }

    /// <summary>
    /// Represents an request for deleting all nodes of a subscription.
    /// </summary>
    public class DeleteSubscription : CodabixNodeRequest
    {
        private readonly IEnumerable<ICodabixNode> nodes;

        internal DeleteSubscription(long identifier, IEnumerable<ICodabixNode> nodes, CancellationToken cancellationToken)
            : base(identifier, cancellationToken)
        {
            this.nodes = nodes;
        }

        /// <summary>
        /// Gets the nodes of the subscription to delete.
        /// </summary>
        public IEnumerable<ICodabixNode> Nodes
            => nodes;
    }

    /// <summary>
    /// Represents an request for reading values.
    /// </summary>
    public class ReadValues : CodabixNodeRequest
    {
        private readonly TaskCompletionSource completion;
        private readonly IReadOnlyList<ICodabixNode> nodes;

        internal ReadValues(long identifier, IReadOnlyList<ICodabixNode> nodes, CancellationToken cancellationToken)
            : base(identifier, cancellationToken)
        {
            this.nodes = nodes;
            // Created without RunContinuationsAsynchronously, so code awaiting Completion may
            // resume synchronously on the thread that calls Respond.
            completion = new TaskCompletionSource();
        }

        /// <summary>
        /// Gets a task that completes when the value read.
        /// </summary>
        public Task Completion
                => completion.Task;

        /// <summary>
        /// Gets the nodes to read values.
        /// </summary>
        public IReadOnlyList<ICodabixNode> Nodes
            => nodes;

        /// <summary>
        /// Completes the request.
        /// </summary>
        public void Respond()
        {
            // Completion finishes only here. A second call throws InvalidOperationException, and
            // cancelling Token neither completes nor cancels the task.
            completion.SetResult();
        }
    }

    /// <summary>
    /// Represents an request for update a subscription.
    /// </summary>
    public class UpdateSubscription : CodabixNodeRequest
    {
        private readonly IEnumerable<(ICodabixNode Node, int? Priority, bool Online)> nodes;

        internal UpdateSubscription(long identifier, IEnumerable<(ICodabixNode Node, int? Priority, bool Online)> nodes, CancellationToken cancellationToken)
            : base(identifier, cancellationToken)
        {
            this.nodes = nodes;
        }

        /// <summary>
        /// Gets the nodes of the subscription to update.
        /// </summary>
        public IEnumerable<(ICodabixNode Node, int? Priority, bool Online)> Nodes
            => nodes;
    }

    /// <summary>
    /// Represents an request for writing values.
    /// </summary>
    public class WriteValues : CodabixNodeRequest
    {
        private readonly TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>> completion;
        private readonly IReadOnlyList<CodabixWriteNodeValueTuple> nodeValues;

        internal WriteValues(IReadOnlyList<CodabixWriteNodeValueTuple> nodeValues, CancellationToken cancellationToken)
            : base(cancellationToken)
        {
            this.nodeValues = nodeValues;
            completion = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>();
        }

        internal WriteValues(long identifier, IReadOnlyList<CodabixWriteNodeValueTuple> nodeValues, CancellationToken cancellationToken)
            : base(identifier, cancellationToken)
        {
            this.nodeValues = nodeValues;
            completion = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>();
        }

        /// <summary>
        /// Gets a task that completes when the request is completed. The result represents the status of each node.
        /// </summary>
        public Task<IReadOnlyList<CodabixNodeValueStatus?>> Completion
            => completion.Task;

        /// <summary>
        /// Gets the nodes and values to write to.
        /// </summary>
        public IReadOnlyList<CodabixWriteNodeValueTuple> NodeValues
            => nodeValues;

        /// <summary>
        /// Creates a new instance of <see cref="WriteValues"/> with specified node values.
        /// </summary>
        public static WriteValues Create(IReadOnlyList<CodabixWriteNodeValueTuple> nodeValues)
        {
            // CancellationToken.None is attached, so Cancel is always false for requests made
            // through Create.
            return new WriteValues(nodeValues, CancellationToken.None);
        }

        /// <summary>
        /// Creates a new instance of <see cref="WriteValues"/> with specified node values.
        /// </summary>
        public static WriteValues Create(params CodabixWriteNodeValueTuple[] nodeValues)
        {
            // Forwards to the list overload, so a single tuple becomes a one-element list.
            return Create(nodeValues.StaticCast<IReadOnlyList<CodabixWriteNodeValueTuple>>());
        }

        /// <summary>
        /// Completes the request.
        /// </summary>
        public void Respond(IReadOnlyList<CodabixNodeValueStatus?> results)
        {
            // The same one-shot rule as ReadValues.Respond applies: a second call throws, and
            // Completion stays pending until this runs.
            completion.SetResult(results);
        }
    }
}
