using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Threading.Tasks.Dataflow;
using Lorvirix;

namespace Codabix.ComponentModel.Dataflow
{
    /// <summary>
    /// Represents a producer which provides dta flow of type <typeparamref name="TOutput"/> which
    /// is dependent on a second producer providing dta flow of type <typeparamref name="TInput"/>
    /// which is modified to create the output of type <typeparamref name="TOutput"/>.
    /// </summary>
    /// <typeparam name="TInput">Type of the actual producer on which this source depends.</typeparam>
    /// <typeparam name="TOutput">
    /// Type of values provided by this source.
    /// The transformation from <typeparamref name="TInput"/> to <typeparamref name="TOutput"/> is
    /// accomplished by the constructor.
    /// </typeparam>
    public class CodabixTransformingDataSource<TInput, TOutput> : ICodabixDataSource<TOutput>, IObservable<TOutput>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IObservable<TOutput> observable;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IPropagatorBlock<TInput, TOutput> block;


        /// <summary>
        /// Gathers the specified <paramref name="block"/> to build a data source.
        /// </summary>
        /// <param name="block">
        /// The actual working block for data processing.
        /// </param>
        internal CodabixTransformingDataSource(IPropagatorBlock<TInput, TOutput> block)
        {
            Guard.DenyNull(block, nameof(block));

            this.block = block;
            this.observable = Block().AsObservable();
        }


        /// <inheritdoc/>
        public Task Completion => Block().Completion;


        /// <summary>
        /// Gets the actual working block of this source.
        /// </summary>
        /// <returns>The block processing the data.</returns>
        internal IPropagatorBlock<TInput, TOutput> Block() => block;

        /// <summary>
        /// Signals that no more data will be accepted by this source.
        /// </summary>
        public void Complete() => Block().Complete();

        /// <summary>
        /// Causes this source to complete in a faulted state.
        /// </summary>
        /// <param name="exception">The exception causing the fault.</param>
        public void Fault(Exception exception) => Block().Fault(exception);

        /// <inheritdoc/>
        public IDisposable LinkTo(CodabixDataTarget<TOutput> target)
        {
            Guard.DenyNull(target, nameof(target));

            return Block().LinkTo(target.Block);
        }

        IDisposable ICodabixDataSource<TOutput>.LinkTo(ICodabixDataTarget<TOutput> target)
        {
            Guard.DenyNull(target, nameof(target));

            if (target is CodabixDataTarget<TOutput> casted)
            {
                return LinkTo(casted);
            }
            else
            {
                throw new ArgumentException("Target is expected to be of the same class type.");
            }
        }

        /// <summary>
        /// Synchronously receives the next value provided by this source.
        /// </summary>
        /// <returns>The received value.</returns>
        public TOutput Read() => Block().Receive();

        /// <summary>
        /// Asynchronously receives the next value provided by this source.
        /// </summary>
        /// <returns>A task providing the received value.</returns>
        public Task<TOutput> ReadAsync() => Block().ReceiveAsync();

        IDisposable IObservable<TOutput>.Subscribe(IObserver<TOutput> observer) => observable.Subscribe(observer);
    }
}
