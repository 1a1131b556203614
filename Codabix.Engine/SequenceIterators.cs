/*
 * Declares three integer iterator objects that differ only in the inputs they hold: a start value
 * and count with a source; lower and upper bounds with a position, a source and its state; or a
 * count alone. Each constructor just stores the given state and the id of the creating thread.
 * CurrentValue is public while current stays private.
 */
using System.Diagnostics;
using System.Threading;

internal static partial class SequenceIterators
{
    internal sealed partial class IntSequenceIterator : eh<int>, hl, fl<int>, IInitializable, IStateProvider
    {
        private int state;
        private int current;
        private int initialThreadId;
        private int startValue;
        public int CurrentValue;
        private int count;
        private fl<int> source;
        [DebuggerHidden]
        public IntSequenceIterator(int state)
        {
            this.state
                = state;
            // Thread.CurrentThread.ManagedThreadId is the same id that
            // Environment.CurrentManagedThreadId returns, as used by the plugin type enumerator.
            initialThreadId
                = Thread.CurrentThread.ManagedThreadId;
        }
    }

    internal sealed partial class IntRangeIterator : eh<int>, hl, fl<int>, IInitializable, IStateProvider
    {
        private int state;
        private int current;
        private int initialThreadId;
        private int lower;
        public int CurrentValue;
        private int upper;
        private int position;
        private fl<int> source;
        private int sourceState;
        [DebuggerHidden]
        public IntRangeIterator(int state)
        {
            this.state
                = state;
            initialThreadId
                = Thread.CurrentThread.ManagedThreadId;
        }
    }

    internal sealed partial class IntCountIterator : eh<int>, hl, fl<int>, IInitializable, IStateProvider
    {
        private int state;
        private int current;
        private int initialThreadId;
        private int count;
        [DebuggerHidden]
        public IntCountIterator(int state)
        {
            this.state
                = state;
            initialThreadId
                = Thread.CurrentThread.ManagedThreadId;
        }
    }
}
