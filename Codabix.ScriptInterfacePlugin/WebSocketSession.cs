/*
 * Session over a WebSocket that holds the runtime, a deferred action, two cancellation sources and
 * a text reader. It has async state machines for receiving and for sending. The receive machine
 * keeps a StringBuilder, a running byte count, a read count and a char buffer, and its state has
 * an optional Limit. The send machine carries a payload and a text flag. Both machines store a
 * caught exception with a catch state and can yield.
 */
using System;
using System.IO;
using System.Net.WebSockets;
using System.Threading;

internal sealed partial class WebSocketSession : IDisposable
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly ScriptRuntime runtime;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly DeferredActionBase deferredAction;

    /// <summary>
    /// Set once in the constructor and never replaced, so the session stays bound to a single
    /// socket.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly WebSocket webSocket;

    /// <summary>
    /// Two separate sources are kept, so cancelling one does not by itself cancel the other.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly CancellationTokenSource outerCancellation;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly CancellationTokenSource innerCancellation;

    /// <summary>
    /// The only field that is not readonly. The constructor does not set it, so it is null until
    /// assigned.
    /// </summary>
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private TextReader reader;

    /// <summary>
    /// Stores all five arguments as given. It does no null checks and starts no I/O.
    /// </summary>
    public WebSocketSession(ScriptRuntime runtime, DeferredActionBase deferredAction, WebSocket webSocket, CancellationTokenSource outerCancellation, CancellationTokenSource innerCancellation)
    {
        this.runtime = runtime;
        this.webSocket = webSocket;
        this.deferredAction = deferredAction;
        this.outerCancellation = outerCancellation;
        this.innerCancellation = innerCancellation;
    }

    /// <summary>
    /// Calls Dispose(true), then SuppressFinalize, so any finalizer is skipped once cleanup has
    /// run.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private sealed partial class ReceiveState
    {
        /// <summary>
        /// A null Limit means no limit value is set.
        /// </summary>
        public int? Limit;

        public WebSocketSession Session;

        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
        internal partial struct ReceiveAsyncStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public int state;

            /// <summary>
            /// The receive task completes with an object, so its result is not tied to one type.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<object> builder;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public ReceiveState context;

            /// <summary>
            /// Collects the text of the message as it is read.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private global::System.Text.StringBuilder messageText;

            /// <summary>
            /// This is a long, so the byte count can go past the int range on long sessions.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private long totalBytes;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private int readCount;

            /// <summary>
            /// Typed as object, so any caught value can be held until catchState is acted on.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private object caughtException;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private int catchState;

            /// <summary>
            /// A ValueTask awaiter may have its result read only once, so it is stored between
            /// suspension and resumption.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private global::System.Runtime.CompilerServices.ValueTaskAwaiter<global::System.Net.WebSockets.ValueWebSocketReceiveResult> receiveAwaiter;

            /// <summary>
            /// Buffer for decoded characters; readAwaiter yields the count read into it.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private char[] charBuffer;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private global::System.Runtime.CompilerServices.ValueTaskAwaiter<int> readAwaiter;

            /// <summary>
            /// Holds the awaiter for a yield, which gives up the thread before continuing.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private global::System.Runtime.CompilerServices.YieldAwaitable.YieldAwaiter yieldAwaiter;

            [global::System.Diagnostics.DebuggerHidden]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
                this.builder.SetStateMachine(stateMachine);
            }
        }
    }

    private sealed partial class SendState
    {
        /// <summary>
        /// Payload holds the bytes to send, and IsText chooses between a text message and a binary
        /// message.
        /// </summary>
        public WebSocketSession Session;

        public byte[] Payload;

        public bool IsText;

        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
        internal partial struct SendAsyncStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public int state;

            /// <summary>
            /// The send task completes with Jurassic's Undefined, so script callers get undefined
            /// as the result.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<Jurassic.Undefined> builder;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public SendState context;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private object caughtException;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private int catchState;

            /// <summary>
            /// This is a non-generic ValueTask awaiter, because the send returns no value.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private global::System.Runtime.CompilerServices.ValueTaskAwaiter sendAwaiter;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private global::System.Runtime.CompilerServices.YieldAwaitable.YieldAwaiter yieldAwaiter;

            [global::System.Diagnostics.DebuggerHidden]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
                // Forwards to the builder so it keeps the boxed copy of this struct.
                this.builder.SetStateMachine(stateMachine);
            }
        }
    }
}
