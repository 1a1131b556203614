/*
 * Script object with one Send callback of declared length 1. Its request class carries a host name
 * and an owner, and a state machine sends one ping to that host and completes a task with the
 * PingReply. The machine creates a Ping, awaits SendPingAsync and disposes the Ping once a reply
 * or an exception is produced, but never while it is suspended waiting.
 */
using System;
using Jurassic.Library;

internal sealed partial class PingObject : ObjectInstance
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly ScriptRuntime runtime;

    public PingObject(ScriptRuntime runtime)
        : base(runtime.GetEngineObject().GetScriptEngine())
    {
        this.runtime = runtime;
        runtime.DefineMember(this, StringLookup.Get(2120450099), new Func<object, object[], object>(Send), 1);
    }

    [global::System.Serializable]
    private sealed class PingCallbacks
    {
        /// <summary>
        /// Static and mutable, so it is shared by every PingObject. It starts as null until
        /// assigned.
        /// </summary>
        public static Action Handler;

        public static readonly PingCallbacks Instance = new PingCallbacks();
    }

    private sealed partial class PingRequest
    {
        public string Host;

        public PingObject Owner;

        [global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Auto)]
        internal struct PingAsyncStateMachine : global::System.Runtime.CompilerServices.IAsyncStateMachine
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public int State;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public global::System.Runtime.CompilerServices.AsyncTaskMethodBuilder<global::System.Net.NetworkInformation.PingReply> Builder;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public PingRequest Context;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private global::System.Net.NetworkInformation.Ping ping;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            private global::System.Runtime.CompilerServices.TaskAwaiter<global::System.Net.NetworkInformation.PingReply> pendingAwaiter;

            /// <summary>
            /// Each call either starts afresh or resumes from state 0. It ends by returning while
            /// suspended, or by setting the task's result or exception.
            /// </summary>
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.MoveNext()
            {
                int currentState = this.State;
                PingRequest request = this.Context;
                global::System.Net.NetworkInformation.PingReply reply;
                try
                {
                    // Any state other than 0 is a fresh start and needs a new Ping; state 0
                    // resumes with the Ping already stored.
                    if (currentState != 0)
                    {
                        this.ping = new global::System.Net.NetworkInformation.Ping();
                    }

                    try
                    {
                        global::System.Runtime.CompilerServices.TaskAwaiter<global::System.Net.NetworkInformation.PingReply> awaiter;
                        if (currentState != 0)
                        {
                            awaiter = this.ping.SendPingAsync(request.Host).GetAwaiter();
                            // If the send has not finished, the awaiter is saved, the state
                            // becomes 0 and a continuation is registered before returning. The
                            // finally block still runs, but with currentState at 0 it leaves the
                            // Ping alive for the resume.
                            if (!awaiter.IsCompleted)
                            {
                                currentState = 0;
                                this.State = 0;
                                this.pendingAwaiter = awaiter;
                                this.Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            // On resume, the saved awaiter is taken and its field is cleared, and
                            // the state moves to -1 so the finally block disposes the Ping.
                            awaiter = this.pendingAwaiter;
                            this.pendingAwaiter = default(global::System.Runtime.CompilerServices.TaskAwaiter<global::System.Net.NetworkInformation.PingReply>);
                            currentState = -1;
                            this.State = -1;
                        }

                        // GetResult rethrows any failure of the send, which the outer catch turns
                        // into a faulted task.
                        reply = awaiter.GetResult();
                    }
                    finally
                    {
                        // Disposal happens only when not suspended. This covers both a send that
                        // finished at once and one that resumed.
                        if (currentState < 0 && this.ping != null)
                        {
                            ((IDisposable)this.ping).Dispose();
                        }
                    }
                }
                catch (Exception exception)
                {
                    // On failure, the state becomes -2 and the Ping reference is dropped before
                    // the exception is passed to the task.
                    this.State = -2;
                    this.ping = null;
                    this.Builder.SetException(exception);
                    return;
                }

                this.State = -2;
                this.ping = null;
                this.Builder.SetResult(reply);
            }

            [global::System.Diagnostics.DebuggerHidden]
            void global::System.Runtime.CompilerServices.IAsyncStateMachine.SetStateMachine(global::System.Runtime.CompilerServices.IAsyncStateMachine stateMachine)
            {
                // Forwards to the builder so it keeps the boxed copy of this struct.
                this.Builder.SetStateMachine(stateMachine);
            }
        }
    }
}
