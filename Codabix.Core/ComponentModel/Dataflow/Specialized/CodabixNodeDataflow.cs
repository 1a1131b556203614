using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Codabix.EntityModel;
using Codabix.Threading;
using Lorvirix;

namespace Codabix.ComponentModel.Dataflow.Specialized
{
    /// <summary>
    /// A specialized dataflow that handles node requests for read and write operations on multiple nodes.
    /// </summary>
    public partial class CodabixNodeDataflow : CodabixDataflow<CodabixNodeRequest>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixNodeService nodeService;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IEnumerable<ICodabixNode> nodes;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixNodeDataflow"/> class.
        /// </summary>
        /// <param name="producers">The data producers.</param>
        /// <param name="consumers">The data consumers.</param>
        /// <param name="nodeService">The node service associated to the <paramref name="nodes"/>.</param>
        /// <param name="nodes">The nodes to access.</param>
        private CodabixNodeDataflow(
            IEnumerable<ICodabixDataProducer<CodabixNodeRequest>> producers,
            IEnumerable<ICodabixDataConsumer<CodabixNodeRequest>> consumers,
            ICodabixNodeService nodeService,
            IEnumerable<ICodabixNode> nodes) : base(producers, consumers)
        {
            Guard.DenyNull(nodeService, nameof(nodeService));
            Guard.DenyNull(nodes, nameof(nodes));

            this.nodeService = nodeService;
            this.nodes = nodes;
        }

        /// <summary>
        /// Creates an <see cref="CodabixDataflow{TData}.Origin{TDataflow}"/>.
        /// </summary>
        /// <param name="producers">The data producers.</param>
        /// <returns>The origin.</returns>
        public static NodeOrigin From(IEnumerable<ICodabixDataProducer<CodabixNodeRequest>> producers)
            => new(producers);

        /// <summary>
        /// Creates an <see cref="CodabixDataflow{TData}.Origin{TDataflow}"/>.
        /// </summary>
        /// <param name="producers">The data producers.</param>
        /// <returns>The origin.</returns>
        public static NodeOrigin From(params ICodabixDataProducer<CodabixNodeRequest>[] producers)
            => From((IEnumerable<ICodabixDataProducer<CodabixNodeRequest>>)producers);

        /// <summary>
        /// A specialized dataflow that is wrapped by an <see cref="CodabixDataflow{TData}.Origin{TDataflow}"/>.
        /// </summary>
        /// <param name="entity">The entity to get the associated entities from.</param>
        /// <param name="nodes">The nodes to access.</param>
        /// <returns>The origin.</returns>
        public static Origin<CodabixNodeDataflow> FromRead(ICodabixEntity entity, IEnumerable<ICodabixNode> nodes)
            => FromRead(entity.Binding.Service.NodeService, nodes);

        /// <summary>
        /// A specialized dataflow that is wrapped by an <see cref="CodabixDataflow{TData}.Origin{TDataflow}"/>.
        /// </summary>
        /// <param name="nodeService">The node service associated to the <paramref name="nodes"/>.</param>
        /// <param name="nodes">The nodes to access.</param>
        /// <returns>The origin.</returns>
        public static Origin<CodabixNodeDataflow> FromRead(ICodabixNodeService nodeService, IEnumerable<ICodabixNode> nodes)
        {
            return new(
                (producers, consumers) => new CodabixNodeDataflow(
                    producers.Append(new Subscription()),
                    consumers,
                    nodeService,
                    nodes),
                Array.Empty<ICodabixDataProducer<CodabixNodeRequest>>());
        }

        /// <summary>
        /// A specialized dataflow that is wrapped by an <see cref="CodabixDataflow{TData}.Origin{TDataflow}"/>.
        /// </summary>
        /// <param name="entity">The entity to get the associated entities from.</param>
        /// <param name="nodes">The nodes to access.</param>
        /// <returns>The origin.</returns>
        public static Origin<CodabixNodeDataflow> FromRead(ICodabixEntity entity, params ICodabixNode[] nodes)
            => FromRead(entity, (IEnumerable<ICodabixNode>)nodes);

        /// <summary>
        /// A specialized dataflow that is wrapped by an <see cref="CodabixDataflow{TData}.Origin{TDataflow}"/>.
        /// </summary>
        /// <param name="nodeService">The node service associated to the <paramref name="nodes"/>.</param>
        /// <param name="nodes">The nodes to access.</param>
        /// <returns>The origin.</returns>
        public static Origin<CodabixNodeDataflow> FromRead(ICodabixNodeService nodeService, params ICodabixNode[] nodes)
            => FromRead(nodeService, (IEnumerable<ICodabixNode>)nodes);

        /// <summary>
        /// A specialized dataflow that is wrapped by an <see cref="CodabixDataflow{TData}.Origin{TDataflow}"/>.
        /// </summary>
        /// <param name="entity">The entity to get the associated entities from.</param>
        /// <param name="nodes">The nodes to access.</param>
        /// <returns>The origin.</returns>
        public static Origin<CodabixNodeDataflow> FromReadWrite(ICodabixEntity entity, IEnumerable<ICodabixNode> nodes)
            => FromReadWrite(entity.Binding.Service.NodeService, nodes);

        /// <summary>
        /// A specialized dataflow that is wrapped by an <see cref="CodabixDataflow{TData}.Origin{TDataflow}"/>.
        /// </summary>
        /// <param name="nodeService">The node service associated to the <paramref name="nodes"/>.</param>
        /// <param name="nodes">The nodes to access.</param>
        /// <returns>The origin.</returns>
        public static Origin<CodabixNodeDataflow> FromReadWrite(ICodabixNodeService nodeService, IEnumerable<ICodabixNode> nodes)
        {
            return new(
                (producers, consumers) => new CodabixNodeDataflow(
                    producers.Append(new Subscription()).Append(new NodeWriterDataProvider(nodeService)),
                    consumers,
                    nodeService,
                    nodes),
                Array.Empty<ICodabixDataProducer<CodabixNodeRequest>>());
        }

        /// <summary>
        /// A specialized dataflow that is wrapped by an <see cref="CodabixDataflow{TData}.Origin{TDataflow}"/>.
        /// </summary>
        /// <param name="entity">The entity to get the associated entities from.</param>
        /// <param name="nodes">The nodes to access.</param>
        /// <returns>The origin.</returns>
        public static Origin<CodabixNodeDataflow> FromReadWrite(ICodabixEntity entity, params ICodabixNode[] nodes)
            => FromReadWrite(entity, (IEnumerable<ICodabixNode>)nodes);

        /// <summary>
        /// A specialized dataflow that is wrapped by an <see cref="CodabixDataflow{TData}.Origin{TDataflow}"/>.
        /// </summary>
        /// <param name="nodeService">The node service associated to the <paramref name="nodes"/>.</param>
        /// <param name="nodes">The nodes to access.</param>
        /// <returns>The origin.</returns>
        public static Origin<CodabixNodeDataflow> FromReadWrite(ICodabixNodeService nodeService, params ICodabixNode[] nodes)
            => FromReadWrite(nodeService, (IEnumerable<ICodabixNode>)nodes);

        /// <summary>
        /// A specialized dataflow that is wrapped by an <see cref="CodabixDataflow{TData}.Origin{TDataflow}"/>.
        /// </summary>
        /// <param name="entity">The entity to get the associated entities from.</param>
        /// <param name="nodes">The nodes to access.</param>
        /// <returns>The origin.</returns>
        public static Origin<CodabixNodeDataflow> FromWrite(ICodabixEntity entity, IEnumerable<ICodabixNode> nodes)
            => FromWrite(entity.Binding.Service.NodeService, nodes);

        /// <summary>
        /// A specialized dataflow that is wrapped by an <see cref="CodabixDataflow{TData}.Origin{TDataflow}"/>.
        /// </summary>
        /// <param name="nodeService">The node service associated to the <paramref name="nodes"/>.</param>
        /// <param name="nodes">The nodes to access.</param>
        /// <returns>The origin.</returns>
        public static Origin<CodabixNodeDataflow> FromWrite(ICodabixNodeService nodeService, IEnumerable<ICodabixNode> nodes)
        {
            return new(
                (producers, consumers) => new CodabixNodeDataflow(
                    producers.Append(new NodeWriterDataProvider(nodeService)),
                    consumers,
                    nodeService,
                    nodes),
                Array.Empty<ICodabixDataProducer<CodabixNodeRequest>>());
        }

        /// <summary>
        /// A specialized dataflow that is wrapped by an <see cref="CodabixDataflow{TData}.Origin{TDataflow}"/>.
        /// </summary>
        /// <param name="entity">The entity to get the associated entities from.</param>
        /// <param name="nodes">The nodes to access.</param>
        /// <returns>The origin.</returns>
        public static Origin<CodabixNodeDataflow> FromWrite(ICodabixEntity entity, params ICodabixNode[] nodes)
            => FromWrite(entity, (IEnumerable<ICodabixNode>)nodes);

        /// <summary>
        /// A specialized dataflow that is wrapped by an <see cref="CodabixDataflow{TData}.Origin{TDataflow}"/>.
        /// </summary>
        /// <param name="nodeService">The node service associated to the <paramref name="nodes"/>.</param>
        /// <param name="nodes">The nodes to access.</param>
        /// <returns>The origin.</returns>
        public static Origin<CodabixNodeDataflow> FromWrite(ICodabixNodeService nodeService, params ICodabixNode[] nodes)
            => FromWrite(nodeService, (IEnumerable<ICodabixNode>)nodes);

        protected override async Task AfterRunAsync()
        {
            var producers = Producers.OfType<Subscription>();
            var writers = Producers.OfType<NodeWriterDataProvider>();

            if (producers.Any() || writers.Any())
            {
                using var nodeLock = await nodeService.EnterLockAsync(CodabixNodeLockMode.ReadWrite);

                foreach (var node in nodes)
                {
                    foreach (var producer in producers)
                    {
                        node.UnregisterReader(producer, 100);
                    }

                    foreach (var writer in writers)
                    {
                        node.UnregisterWriter(writer, 100);
                    }
                }
            }

            await base.AfterRunAsync();
        }

        protected override async Task BeforeRunAsync()
        {
            var producers = Producers.OfType<Subscription>();
            var writers = Producers.OfType<NodeWriterDataProvider>();

            if (producers.Any() || writers.Any())
            {
                using var nodeLock = await nodeService.EnterLockAsync(CodabixNodeLockMode.ReadWrite);

                foreach (var node in nodes)
                {
                    foreach (var producer in producers)
                    {
                        // Always register subscription.
                        node.RegisterReader(producer, 100);
                    }

                    foreach (var writer in writers)
                    {
                        // Always register writers.
                        node.RegisterWriter(writer, 100);
                    }
                }
            }

            await base.BeforeRunAsync();
        }

        private sealed partial class NodeWriterDataProvider : CodabixDataProvider<CodabixNodeRequest>, ICodabixNodeWriter
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly ICodabixNodeService nodeService;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private long requestId;

            internal NodeWriterDataProvider(ICodabixNodeService nodeService)
            {
                this.nodeService = nodeService;
            }

            public Int32 Level => 100;

            public async Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(IReadOnlyList<CodabixWriteNodeValueTuple> values)
            {
                var list = new List<(int i, CodabixWriteNodeValueTuple t)>();
                var otherList = new List<(int i, CodabixWriteNodeValueTuple t)>();

                // Separate values that originate from a source owner from all other values.
                for (var i = 0; i < values.Count; i++)
                {
                    var tuple = values[i];
                    if (tuple.Source is ICodabixDataSourceOwner<CodabixNodeRequest>)
                    {
                        list.Add((i, tuple));
                    }
                    else
                    {
                        otherList.Add((i, tuple));
                    }
                }

                var task = WriteWithSourceAsync(list.Select(t => t.t).ToArray());
                var stash = WriteWithoutSourceAsync(otherList.Select(t => t.t).ToArray());

                var v1 = (list.Select(t => t.i).ToArray(), await task);
                var v2 = (otherList.Select(t => t.i).ToArray(), await stash);
                return Combine(v1, v2);
            }
        }

        private sealed class NodeDataProcessor : CodabixDataProcessor<CodabixNodeRequest>.Async
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly ICodabixNodeService nodeService;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly IEnumerable<ICodabixNode> nodes;

            internal NodeDataProcessor(ICodabixNodeService nodeService, IEnumerable<ICodabixNode> nodes)
            {
                this.nodeService = nodeService;
                this.nodes = nodes;
            }

            protected override async Task ExecuteAsync(CodabixNodeRequest request)
            {
                if (request is CodabixNodeRequest.WriteValues writeRequest)
                {
                    var values = writeRequest.NodeValues.Where(value => nodes.Contains(value.Node));

                    await CodabixTaskFactory.WrapTaskExecution(async () =>
                    {
                        using var nodeLock = await nodeService.EnterLockAsync(CodabixNodeLockMode.ReadWrite);
                        IReadOnlyList<CodabixNodeValueStatus?> statuses;

                        try
                        {
                            statuses = await nodeLock.WriteNodeValuesAsync(values);
                        }
                        catch (Exception ex) when (ex.CanCatch())
                        {
                            CodabixNodeValueStatus? status = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
                            statuses = values.Select(value => status).ToList();
                        }

                        CodabixTaskFactory.WrapCallContextChange(() => writeRequest.Respond(statuses));
                    }, false);
                }
            }
        }

        private sealed partial class Subscription : CodabixDataProvider<CodabixNodeRequest>, ICodabixNodeReader
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private long requestId;

            public Int32 Level => 100;

            public Task ReadValuesAsync(IReadOnlyList<ICodabixNode> nodes)
            {
                var request = new CodabixNodeRequest.ReadValues(NextRequestId(), nodes, CancelToken);
                Offer(request);
                return request.Completion;
            }

            public void SubscriptionCreated(IEnumerable<(ICodabixNode, int?, bool)> nodes)
            {
                var request = new CodabixNodeRequest.CreateSubscription(NextRequestId(), nodes, CancelToken);
                Offer(request);
            }

            public void SubscriptionModified(IEnumerable<(ICodabixNode, int?, bool)> nodes)
            {
                var request = new CodabixNodeRequest.UpdateSubscription(NextRequestId(), nodes, CancelToken);
                Offer(request);
            }

            public void SubscriptionRemoved(IEnumerable<ICodabixNode> nodes)
            {
                var request = new CodabixNodeRequest.DeleteSubscription(NextRequestId(), nodes, CancelToken);
                Offer(request);
            }
        }

        /// <summary>
        /// The origin of a dataflow whose data is written to nodes.
        /// </summary>
        public sealed class NodeOrigin
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly IEnumerable<ICodabixDataProducer<CodabixNodeRequest>> producers;

            public NodeOrigin(IEnumerable<ICodabixDataProducer<CodabixNodeRequest>> producers)
            {
                Guard.DenyNull(producers, nameof(producers));
                this.producers = producers.Where(producer => producer != null);
            }

            public Sink<CodabixNodeDataflow> To(ICodabixEntity entity, IEnumerable<ICodabixNode> nodes)
                => To(entity.Binding.Service.NodeService, nodes);

            public Sink<CodabixNodeDataflow> To(ICodabixNodeService nodeService, IEnumerable<ICodabixNode> nodes)
            {
                Guard.DenyNull(nodeService, nameof(nodeService));
                Guard.DenyNull(nodes, nameof(nodes));

                return new(() => new CodabixNodeDataflow(
                    producers,
                    new[] { new NodeDataProcessor(nodeService, nodes) },
                    nodeService,
                    nodes));
            }

            public Sink<CodabixNodeDataflow> To(ICodabixEntity entity, params ICodabixNode[] nodes)
                => To(entity.Binding.Service.NodeService, nodes);

            public Sink<CodabixNodeDataflow> To(ICodabixNodeService nodeService, params ICodabixNode[] nodes)
            {
                Guard.DenyNull(nodeService, nameof(nodeService));
                Guard.DenyNull(nodes, nameof(nodes));

                return To(nodeService, (IEnumerable<ICodabixNode>)nodes);
            }
        }
    }
}
