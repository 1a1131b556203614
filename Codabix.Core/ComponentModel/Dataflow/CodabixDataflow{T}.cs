using Codabix.Threading;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lorvirix;

namespace Codabix.ComponentModel.Dataflow
{
    /// <summary>
    /// Wraps a bidirectional data flow from code of generic type <typeparamref name="T"/>
    /// providing producers and consumers to perform the actual data flow internally.
    /// </summary>
    /// <typeparam name="T">Type of data to flow.</typeparam>
    public class CodabixDataflow<T> : ICodabixDataflow
    {
        /// <summary>
        /// Hidden from the debugger because the same arrays are exposed through Producers and
        /// Consumers.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixDataProducer<T>[] producers;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixDataConsumer<T>[] consumers;


        /// <summary>
        /// Gathers the specified <paramref name="producers"/> and <paramref name="consumers"/>
        /// to be able to provide a data flow of code of generic type <typeparamref name="T"/> between these objects.
        /// </summary>
        /// <param name="producers">Producers providing the data flow.</param>
        /// <param name="consumers">Consumers taking the data provided by the specified <paramref name="producers"/>.</param>
        public CodabixDataflow(IEnumerable<ICodabixDataProducer<T>> producers, IEnumerable<ICodabixDataConsumer<T>> consumers)
        {
            Guard.DenyNull(producers, nameof(producers));
            Guard.DenyNull(consumers, nameof(consumers));

            // Nulls are dropped and the sequences are copied into arrays once, so later changes to
            // the caller's sequences do not reach this instance. Empty sequences are accepted and
            // yield a flow with no producers or consumers. Duplicates are kept.
            this.producers = (from producer in producers
                              where producer != null
                              select producer).ToArray();

            this.consumers = (from consumer in consumers
                              where consumer != null
                              select consumer).ToArray();
        }


        /// <summary>
        /// Gets the consumers of this data flow.
        /// </summary>
        public IReadOnlyList<ICodabixDataConsumer<T>> Consumers => consumers;

        /// <summary>
        /// Gets the producers of this data flow.
        /// </summary>
        public IReadOnlyList<ICodabixDataProducer<T>> Producers => producers;


        /// <summary>
        /// When implemented in derived classes, provides an opportunity to signal
        /// that after the actual data flow has been executed.
        /// </summary>
        /// <returns>A task performing the after of data flow.</returns>
        protected virtual Task AfterRunAsync() => Task.CompletedTask;

        /// <summary>
        /// When implemented in derived classes, provides an opportunity to perform
        /// work before the actual data flow is executed.
        /// </summary>
        /// <returns>A task performing the preparation of the data flow.</returns>
        protected virtual Task BeforeRunAsync() => Task.CompletedTask;


        /// <summary>
        /// Provides some data flow between <see cref="Producers">producers</see>
        /// and <see cref="Consumers">consumers</see> of this object.
        /// </summary>
        /// <param name="context">The context of the data flow.</param>
        /// <param name="token">The token by which this flow can be cancelled.</param>
        /// <returns>A task completed when the flow has been finished.</returns>
        public async Task RunAsync(CodabixDataContext context, CancellationToken token)
        {
            // Context is required here. Sink.Flow passes CodabixDataContext.None rather than null.
            Guard.DenyNull(context, nameof(context));

            // Nested usings dispose in reverse order: the producer branch, then the consumer
            // branch, then the outer branch.
            using (var branch = CodabixDataflow.CreateBranch("branch"))
            {
                // Filled only after RunIntrinsicAsync is declared. The local function reads this
                // list when it runs, not when it is declared.
                var branchTasks = new List<Task>();

                using (var consumerBranch = branch.CreateChild("consumerBranch"))
                {
                    var consumerTasks = new List<Task>();
                    var consumerToken = consumerBranch.Token;
                    // Every consumer's RunAsync is called before any producer starts, so each
                    // producer receives the full consumer array with all consumers already
                    // started.
                    foreach (var consumer in consumers)
                    {
                        var task = consumer.RunAsync(context, consumerToken);
                        consumerTasks.Add(task);
                    }

                    using (var producerBranch = branch.CreateChild("producerBranch"))
                    {
                        var producerTasks = new List<Task>();
                        var producerToken = producerBranch.Token;
                        foreach (var producer in producers)
                        {
                            // Every producer gets the same consumer array, so all producers feed
                            // all consumers.
                            var task = producer.RunAsync(context, consumers, producerToken);
                            producerTasks.Add(task);
                        }

                        async Task RunIntrinsicAsync()
                        {
                            // By this point all consumer and producer tasks have already been
                            // started, so this hook runs alongside them rather than ahead of them.
                            // If it throws, the try below is never entered: the branches are not
                            // merged and AfterRunAsync is not called.
                            await BeforeRunAsync().ConfigureAwait(false);

                            try
                            {
                                // Merged with the caller's token, unlike the inner merges, which
                                // use the branch tokens.
                                await branch.MergeAsync(branchTasks, token).ConfigureAwait(false);
                            }
                            finally
                            {
                                // Runs whether the merge completes, throws or is cancelled.
                                await AfterRunAsync().ConfigureAwait(false);
                            }
                        }


                        // Both merge tasks must be in branchTasks before RunIntrinsicAsync is
                        // invoked below, because the outer merge awaits exactly the tasks in the
                        // list at that moment.
                        branchTasks.Add(consumerBranch.MergeAsync(consumerTasks, producerToken));
                        branchTasks.Add(producerBranch.MergeAsync(producerTasks, consumerToken));

                        await CodabixTaskFactory.WrapTaskExecution(RunIntrinsicAsync, true);
                    }
                }
            }
        }


        /// <summary>
        /// Points to a certain data flow that can be executed using this instance.
        /// </summary>
        /// <typeparam name="TDataflow">
        /// Type of the data flow this instance points to. Usually <typeparamref name="TDataflow"/> is
        /// your derived class of <see cref="CodabixDataflow{T}"/> or <see cref="CodabixDataflow{TIn, TOut}"/>.
        /// </typeparam>
        public sealed class Channel<TDataflow> where TDataflow : CodabixDataflow<T>
        {
            /// <summary>
            /// Fixed at construction. Every FlowAsync call on this channel uses the same context.
            /// </summary>
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly CodabixDataContext context;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly TDataflow dataflow;

            /// <summary>
            /// Gathers the specified parameters to be able to execute the specified <paramref name="dataflow"/>.
            /// </summary>
            /// <param name="dataflow">The data flow this instance points to.</param>
            /// <param name="context">The context of the data flow.</param>
            public Channel(TDataflow dataflow, CodabixDataContext context)
            {
                // Both arguments are required. The channel runs this exact instance with this
                // exact context on every call.
                Guard.DenyNull(dataflow, nameof(dataflow));
                Guard.DenyNull(context, nameof(context));

                this.dataflow = dataflow;
                this.context = context;
            }


            /// <summary>
            /// Provides some data flow between <see cref="CodabixDataflow{T}.Producers">producers</see>
            /// and <see cref="CodabixDataflow{T}.Consumers">consumers</see> of this object.
            /// </summary>
            /// <param name="token">The token by which this flow can be cancelled.</param>
            /// <returns>A task completed when the flow has been finished.</returns>
            public Task FlowAsync(CancellationToken token)
                => dataflow.RunAsync(context, token);

            /// <summary>
            /// Provides a <see cref="CodabixDataflow.Controller">controller</see>
            /// to run a data flow that is triggered by the sequence of events
            /// provided by <see cref="ICodabixDataProducer{T}">producers</see>.
            /// </summary>
            /// <returns>The controller of the running data flow.</returns>
            public CodabixDataflow.Controller Run() => CodabixDataflow
                .Run(FlowAsync);
        }

        /// <summary>
        /// Points to noch yet specified consumers to which data can flow.
        /// A <see cref="Sink{TDataflow}">Sink</see> has to be created to
        /// get a fully configured data flow.
        /// </summary>
        /// <typeparam name="TDataflow">
        /// Type of the data flow the resulting <see cref="Sink{TDataflow}"> relates to. Usually
        /// <typeparamref name="TDataflow"/> is your derived class of <see cref="CodabixDataflow{T}"/>
        /// or <see cref="CodabixDataflow{TIn, TOut}"/>.
        /// </typeparam>
        public sealed class Origin<TDataflow> where TDataflow : CodabixDataflow<T>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Func<IEnumerable<ICodabixDataProducer<T>>, IEnumerable<ICodabixDataConsumer<T>>, TDataflow> create;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly IEnumerable<ICodabixDataProducer<T>> producers;


            /// <summary>
            /// Gathers the specified parameters to be able to create an instance of
            /// <typeparamref name="TDataflow"/> in combination with a later added set of <see cref="ICodabixDataConsumer{T}">consumers</see>.
            /// </summary>
            /// <param name="create">A "factory" function taking the producers and consumers to create an instance of <typeparamref name="TDataflow"/>.</param>
            /// <param name="producers">The producers of the data flow.</param>
            public Origin(Func<IEnumerable<ICodabixDataProducer<T>>, IEnumerable<ICodabixDataConsumer<T>>, TDataflow> create, IEnumerable<ICodabixDataProducer<T>> producers)
            {
                // Only the arguments are checked for null. Null entries inside producers are
                // filtered out below.
                Guard.DenyNull(create, nameof(create));
                Guard.DenyNull(producers, nameof(producers));

                this.create = create;
                // Kept as a deferred query, not copied. The source is re-read, and nulls
                // re-filtered, each time create enumerates it, so every created dataflow sees the
                // producers the source holds at that time.
                this.producers = from producer in producers
                                 where producer != null
                                 select producer;
            }

            /// <summary>
            /// Gets a <see cref="Sink{TDataflow}"> based on the given producers and <paramref name="consumers"/>.
            /// </summary>
            /// <param name="consumers">Consumers of the data flow.</param>
            /// <returns>The "sink" defining the data flow of this instance with the specified <paramref name="consumers"/>.</returns>
            public Sink<TDataflow> To(IEnumerable<ICodabixDataConsumer<T>> consumers)
            {
                Guard.DenyNull(consumers, nameof(consumers));

                // create is not called here. It runs each time the sink needs a dataflow, so one
                // sink can build several independent instances.
                return new Sink<TDataflow>(() => create(producers, consumers));
            }

            /// <summary>
            /// Gets a <see cref="Sink{TDataflow}"> based on the given producers and <paramref name="consumers"/>.
            /// </summary>
            /// <param name="consumers">Consumers of the data flow.</param>
            /// <returns>The "sink" defining the data flow of this instance with the specified <paramref name="consumers"/>.</returns>
            public Sink<TDataflow> To(params ICodabixDataConsumer<T>[] consumers)
            {
                Guard.DenyNull(consumers, nameof(consumers));

                // Viewing the array as an IEnumerable selects the other overload. Passing the
                // array directly would bind to this params overload again and recurse without end.
                return To(consumers.StaticCast<IEnumerable<ICodabixDataConsumer<T>>>());
            }
        }

        /// <summary>
        /// Represents a fully configured data flow and points to a certain data
        /// flow that can be executed using this instance.
        /// </summary>
        /// <typeparam name="TDataflow">
        /// Type of the data flow this instance points to. Usually <typeparamref name="TDataflow"/> is
        /// your derived class of <see cref="CodabixDataflow{T}"/> or <see cref="CodabixDataflow{TIn, TOut}"/>.
        /// </typeparam>
        public sealed class Sink<TDataflow> where TDataflow : CodabixDataflow<T>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            private readonly Func<TDataflow> origin;


            /// <summary>
            /// Gathers the specified <paramref name="origin"/> to be able to create a "sink" for data flow.
            /// </summary>
            /// <param name="origin">A closure which allows to create the dataflow referred by this instance.</param>
            public Sink(Func<TDataflow> origin)
            {
                // The factory is invoked on every Flow call and every Use call. Each of those gets
                // its own TDataflow instance.
                Guard.DenyNull(origin, nameof(origin));

                this.origin = origin;
            }


            /// <summary>
            /// Provides some data flow between <see cref="CodabixDataflow{T}.Producers">producers</see>
            /// and <see cref="CodabixDataflow{T}.Consumers">consumers</see> of this object.
            /// </summary>
            /// <param name="token">The token by which this flow can be cancelled.</param>
            /// <returns>A task completed when the flow has been finished.</returns>
            public Task Flow(CancellationToken token) => origin().RunAsync(CodabixDataContext.None, token);

            /// <summary>
            /// Provides a <see cref="CodabixDataflow.Controller">controller</see>
            /// to run a data flow that is triggered by the sequence of events
            /// provided by <see cref="ICodabixDataProducer{T}">producers</see>.
            /// </summary>
            /// <returns>The controller of the running data flow.</returns>
            public CodabixDataflow.Controller Run() => CodabixDataflow
                .Run(Flow);

            /// <summary>
            /// Gets a <see cref="Channel{TDataflow}">channel</see> for performing
            /// a data flow using this <see cref="Sink{TDataflow}">sink</see>.
            /// </summary>
            /// <param name="context">Context of the data flow.</param>
            /// <returns>The channel of this instance using the specified <paramref name="context">context</paramref>.</returns>
            public Channel<TDataflow> Use(CodabixDataContext context)
            {
                Guard.DenyNull(context, nameof(context));

                // The dataflow is created once, here. The returned channel reuses this same
                // instance for every FlowAsync call, unlike Sink.Flow, which builds a new one per
                // call.
                var dataflow = origin();

                return new Channel<TDataflow>(dataflow, context);
            }
        }
    }
}
