/*
 * Adapts a script-defined command handler to the asynchronous node command interface. ExecuteAsync
 * waits for the node lock, enters write access and takes the host sync root. If the subscription
 * is still alive, it swaps the subscription's invoker for a completion state's callback and fires
 * it. The returned task finishes when that completion source is set. State for one execution is
 * split between CommandLockState, which holds the shared context, and CommandCompletionState,
 * which tracks this call's completion.
 */
using Codabix;
using Jurassic;
using Jurassic.Library;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

internal sealed partial class NodeScriptObject
{
    public sealed partial class ScriptCommand : ICodabixNodeAsyncCommand, ICodabixNodeCommand
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly NodeScriptObject2 _Owner;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ObjectInstance _Object;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EventSubscription _Subscription;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FunctionInstance _Function;

        /// <summary>
        /// Stores the owning script object, the script object that registered the handler, its
        /// subscription and the handler function; nothing is invoked here.
        /// </summary>
        public ScriptCommand(NodeScriptObject2 owner, ObjectInstance obj, EventSubscription subscription, FunctionInstance function)
        {
            _Owner = owner;
            _Object = obj;
            _Subscription = subscription;
            _Function = function;
        }

        public async Task ExecuteAsync(CodabixNodeCommandContext context)
        {
            // Each call builds its own lock state, so the command context and the runtime taken
            // from the subscription belong to this execution alone.
            var lockState = new CommandLockState();
            lockState.commandContext = context;
            lockState.command = this;
            lockState.nodeContext = _Subscription.GetRuntime();
            Task? completionTask = null;

            // The node lock is awaited asynchronously and write access is entered on it; both are
            // disposed when the block ends, before the completion task is awaited, so the lock is
            // not held while waiting for the script to finish.
            using (ICodabixNodeLock nodeLock = await lockState.nodeContext.GetHost().GetNodeLockManager().AcquireAsync())
            using (nodeLock.EnterAccessLevel(CodabixNodeLockAccessLevel.Write))
            {
                // The host sync root is taken inside the node lock, the same order the reader and
                // converter paths use.
                lock (lockState.nodeContext.GetHost().GetSyncRoot())
                {
                    // If the subscription is no longer alive, nothing is invoked and
                    // completionTask stays null, which leads to the exception after the block.
                    if (_Subscription.IsAlive())
                    {
                        var completion = new CommandCompletionState();
                        completion.lockState = lockState;
                        // RunContinuationsAsynchronously stops whoever completes the source from
                        // running ExecuteAsync's continuation inline on its own thread.
                        completion.completionSource = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
                        completionTask = completion.completionSource.Task;
                        completion.completed = false;
                        completion.exception = null;
                        // A second subscription on the same runtime is created around
                        // completion.Invoke and kept in the completion state.
                        completion.callback = EventSubscription.Create(lockState.nodeContext, null, new Action(completion.Invoke), false);
                        // The invoker must be replaced before Invoke so that the empty-argument
                        // call is routed through this execution's completion state.
                        _Subscription.Invoker = new Func<FunctionInstance, object[], object>(completion.Invoke);
                        _Subscription.Invoke(Array.Empty<object>());
                    }
                }
            }

            // Reached only when the subscription was dead, so the caller gets an exception rather
            // than a completed task.
            if (completionTask == null)
                throw CreateUnavailableException();
            await completionTask;
        }

        /// <summary>
        /// Per-execution context holding the runtime, the command context and this command;
        /// ExecuteAsync leaves the two selector delegates null.
        /// </summary>
        internal sealed class CommandLockState
        {
            public ScriptRuntime nodeContext = null!;
            public CodabixNodeCommandContext commandContext = null!;
            public ScriptCommand command = null!;
            public Func<CodabixNodeArgument, object>? argumentValueSelector;
            public Func<CodabixNodeArgument, object>? argumentConverter;
        }

        internal sealed partial class CommandCompletionState
        {
            public Exception? exception;
            public bool completed;
            public EventSubscription? callback;
            public TaskCompletionSource completionSource = null!;
            public CommandLockState lockState = null!;
            public Func<Undefined>? undefinedProducer;
        }
    }
}
