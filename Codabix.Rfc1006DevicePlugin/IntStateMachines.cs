/*
 * Declares three int cursor classes, each of which also implements the sequence and provider
 * interfaces itself. Each one keeps a state, a value and the id of the thread that created it;
 * PendingIntOperation and FlushIntOperation also hold an inner int cursor, a start, an index and a
 * public Current.
 */
using System.Collections.Concurrent;

namespace Codabix.Rfc1006DevicePlugin
{
    static partial class IntStateMachines
    {
        internal sealed partial class PendingIntOperation : ITypedSequence<int>, ICursorProvider, ITypedCursor<int>, ICloseable, ICursor
        {
            int state;
            int value;
            int initialThreadId;
            int start;
            public int Current;
            int index;
            int count;
            ITypedCursor<int> inner;
            int step;

            [System.Diagnostics.DebuggerHidden]
            public PendingIntOperation(int state)
            {
                // Stores the starting state and the managed id of the creating thread; no other
                // field is set, so the rest start at their defaults.
                this.state = state;
                initialThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            }
        }
        internal sealed partial class ReadyIntOperation : ITypedSequence<int>, ICursorProvider, ITypedCursor<int>, ICloseable, ICursor
        {
            int state;
            int value;
            int initialThreadId;
            int step;

            [System.Diagnostics.DebuggerHidden]
            public ReadyIntOperation(int state)
            {
                // As in PendingIntOperation, only state and the creating thread's id are set here.
                this.state = state;
                initialThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            }
        }
        internal sealed partial class FlushIntOperation : ITypedSequence<int>, ICursorProvider, ITypedCursor<int>, ICloseable, ICursor
        {
            int state;
            int value;
            int initialThreadId;
            int start;
            public int Current;
            int index;
            ITypedCursor<int> inner;

            [System.Diagnostics.DebuggerHidden]
            public FlushIntOperation(int state)
            {
                // Sets state and the creating thread's id; Current, index and inner start at zero
                // or null.
                this.state = state;
                initialThreadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
            }
        }
    }
}
