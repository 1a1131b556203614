/*
 * Wraps a TPL Dataflow target block so callers can push data into it either directly or as an
 * observer. Write, WriteAsync, Complete, Fault and Completion pass straight through to the block.
 * The IObserver methods go through an adapter built once from the same block, so both paths feed
 * one block and share its completion.
 */
using System.Diagnostics;
using System.Threading.Tasks.Dataflow;
using Lorvirix;

namespace Codabix.ComponentModel.Dataflow
{
    /// <summary>
    /// Input side of a dataflow slot.
    /// </summary>
    /// <typeparam name="T">Type of the data to be provided.</typeparam>
    public partial class CodabixDataTarget<T> : ICodabixDataTarget<T>, IObserver<T>
    {
        //
        //--- _observers
        //

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly IObserver<T> _observers;

        //
        //--- _block
        //

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ITargetBlock<T> _block;

        //
        //--- ctor
        //

        internal CodabixDataTarget(ITargetBlock<T> b)
        {
            b.DenyNull(nameof(b), false);
            _block = b;
            // The adapter is created once and reused, so every observer call reaches the same
            // block; through it OnCompleted completes and OnError faults that block.
            _observers = b.AsObserver();
        }

        //
        //--- Completion
        //

        /// <inheritdoc/>
        public Task Completion => Block.Completion;

        //
        //--- Block
        //

        internal ITargetBlock<T> Block => _block;

        //
        //--- Complete
        //

        /// <inheritdoc/>
        public void Complete()
        {
            Block.Complete();
        }

        //
        //--- Fault
        //

        /// <inheritdoc/>
        public void Fault(Exception exception)
        {
            Block.Fault(exception);
        }

        //
        //--- OnCompleted
        //

        void IObserver<T>.OnCompleted()
        {
            _observers.OnCompleted();
        }

        //
        //--- OnError
        //

        void IObserver<T>.OnError(Exception error)
        {
            _observers.OnError(error);
        }

        //
        //--- OnNext
        //

        void IObserver<T>.OnNext(T value)
        {
            _observers.OnNext(value);
        }

        //
        //--- Write
        //

        /// <inheritdoc/>
        public bool Write(T data)
        {
            // Post does not wait: it returns false at once if the block declines the item, for
            // example because it has completed or its bounded buffer is full.
            return DataflowBlock.Post(Block, data);
        }

        //
        //--- WriteAsync
        //

        /// <inheritdoc/>
        public Task<bool> WriteAsync(T data)
        {
            // SendAsync waits while the block postpones the item; the task's result is false if
            // the block finally declines it.
            return DataflowBlock.SendAsync(Block, data);
        }
    }
}
