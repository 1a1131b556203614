/*
 * Processor base classes whose target is an ActionBlock. The block calls Execute, or ExecuteAsync
 * in the Async variant, for each item, using the run's token. With default block options the items
 * are handled one at a time, in the order they arrive.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;

namespace Codabix.ComponentModel.Dataflow
{
    public abstract class CodabixDataProcessor<T> : CodabixDataConsumer<T>
    {
        protected abstract void Execute(T data);

        protected override ICodabixDataTarget<T> CreateTarget(CancellationToken token)
        {
            return new CodabixDataTarget<T>(new ActionBlock<T>(Execute, new ExecutionDataflowBlockOptions
            {
                CancellationToken = token
            }));
        }

        public abstract class Async : CodabixDataProcessor<T>
        {
            protected abstract Task ExecuteAsync(T data);

            protected override ICodabixDataTarget<T> CreateTarget(CancellationToken token)
            {
                // The ActionBlock awaits each returned task before it starts the next item.
                return new CodabixDataTarget<T>(new ActionBlock<T>(ExecuteAsync, new ExecutionDataflowBlockOptions
                {
                    CancellationToken = token
                }));
            }

            protected sealed override void Execute(T data)
            {
                // Blocks the calling thread until the task completes. Any exception is rethrown
                // directly, not wrapped in an AggregateException.
                ExecuteAsync(data).GetAwaiter().GetResult();
            }
        }
    }
}
