/*
 * Lets a script object act as a node reader. Value reads run the script through its subscription
 * under write access on the runtime's node lock and the host sync root. They hand back a task that
 * a ReadValuesState completes. Subscription notifications call the script's optional created,
 * modified and removed functions, and fall back to the base reader when a function is missing.
 * Readers compare equal by the script object they wrap.
 */
using Codabix;
using Jurassic;
using Jurassic.Library;
using System.Diagnostics.CodeAnalysis;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;

internal sealed partial class NodeScriptObject
{
    public sealed partial class ScriptNodeReader : CodabixNodeReader
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly NodeScriptObject2 _Owner;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ObjectInstance _ReaderObject;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EventSubscription _Subscription;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FunctionInstance? _Test;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FunctionInstance? _SubscriptionCreated;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FunctionInstance? _SubscriptionModified;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FunctionInstance? _SubscriptionRemoved;

        /// <summary>
        /// Any of the three subscription functions may be null; a null one makes the matching
        /// notification use the base behavior.
        /// </summary>
        public ScriptNodeReader(NodeScriptObject2 owner, ObjectInstance readerObject, EventSubscription subscription, FunctionInstance? test,
            FunctionInstance? subscriptionCreated, FunctionInstance? subscriptionModified, FunctionInstance? subscriptionRemoved)
        {
            _Owner = owner;
            _ReaderObject = readerObject;
            _Subscription = subscription;
            _Test = test;
            _SubscriptionCreated = subscriptionCreated;
            _SubscriptionModified = subscriptionModified;
            _SubscriptionRemoved = subscriptionRemoved;

        }

        /// <summary>
        /// Unlike command execution, this path does not await the lock manager; it enters write
        /// access on the runtime's node lock synchronously and returns the task without awaiting
        /// it.
        /// </summary>
        public override Task ReadValuesAsync(IReadOnlyList<ICodabixNode> nodes)
        {
            var readContext = new ReadValuesContext();
            readContext.nodes = nodes;
            readContext.reader = this;
            readContext.nodeContext = _Subscription.GetRuntime();
            Task? task = null;
            using (readContext.nodeContext.GetNodeLock().EnterAccessLevel(CodabixNodeLockAccessLevel.Write))
            {
                lock (readContext.nodeContext.GetHost().GetSyncRoot())
                {
                    if (_Subscription.IsAlive())
                    {
                        var state = new ReadValuesState();
                        state.readContext = readContext;
                        // Created without RunContinuationsAsynchronously, so continuations of the
                        // returned task may run on the thread that completes it.
                        state.completionSource = new TaskCompletionSource();
                        task = state.completionSource.Task;
                        state.scheduledCallback = EventSubscription.Create(state.readContext.nodeContext, null, new Action(state.Invoke), false);
                        // The invoker is replaced before the empty-argument Invoke so the call is
                        // routed to this read's state.
                        _Subscription.Invoker = new Func<FunctionInstance, object[], object>(state.Invoke);
                        _Subscription.Invoke(Array.Empty<object>());
                    }
                }
                // When the subscription is dead, the read counts as done at once: a completed task
                // is returned rather than an exception, unlike ExecuteAsync.
                return task ?? Task.CompletedTask;
            }
        }

        /// <summary>
        /// Each tuple carries a node, an optional integer and a flag; they reach the script through
        /// GetArgumentsProvider only when a created callback exists.
        /// </summary>
        public override void SubscriptionCreated(IEnumerable<(ICodabixNode, int?, bool)> nodes)
        {
            if (_SubscriptionCreated == null)
            {
                base.SubscriptionCreated(nodes);
                return;
            }
            InvokeCallback(_SubscriptionCreated, GetArgumentsProvider(nodes));
        }

        public override void SubscriptionModified(IEnumerable<(ICodabixNode, int?, bool)> nodes)
        {
            if (_SubscriptionModified == null)
            {
                base.SubscriptionModified(nodes);
                return;
            }
            InvokeCallback(_SubscriptionModified, GetArgumentsProvider(nodes));
        }

        /// <summary>
        /// The argument state is built before the null check, so the base fallback receives the
        /// same node sequence that the state holds.
        /// </summary>
        public override void SubscriptionRemoved(IEnumerable<ICodabixNode> nodes)
        {
            var state = new SubscriptionRemovedState();
            state.reader = this;
            state.nodes = nodes;
            if (_SubscriptionRemoved == null)
            {
                base.SubscriptionRemoved(state.nodes);
                return;
            }
            InvokeCallback(_SubscriptionRemoved, new Func<object[]>(state.GetArguments));
        }

        /// <summary>
        /// Readers of a different runtime type never match; two distinct readers that wrap the same
        /// script object compare equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj == null || GetType() != obj.GetType())
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            return EqualityComparer<ObjectInstance>.Default.Equals(_ReaderObject, ((ScriptNodeReader)obj)._ReaderObject);
        }

        /// <summary>
        /// Uses the wrapped object's hash, which stays consistent with Equals, so equal readers
        /// produce equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return _ReaderObject.GetHashCode();
        }

        internal sealed partial class ReadValuesState
        {
            /// <summary>
            /// Holds one read's completion source and its scheduled callback, which ReadValuesAsync
            /// creates together.
            /// </summary>
            public TaskCompletionSource completionSource = null!;
            public EventSubscription scheduledCallback = null!;
            public ReadValuesContext readContext = null!;
            public Action? continuationAction;
            public Func<Undefined>? undefinedProducer;
            public Action<object>? valueConsumer;
        }

        internal sealed class ReadValuesContext
        {
            /// <summary>
            /// Carries the nodes being read, the reader and the runtime from its subscription;
            /// ReadValuesAsync does not set nodeSelector.
            /// </summary>
            public IReadOnlyList<ICodabixNode> nodes = null!;
            public ScriptNodeReader reader = null!;
            public ScriptRuntime nodeContext = null!;
            public Func<ICodabixNode, BoxedValue<CallbackRegistry>>? nodeSelector;
        }

        internal sealed partial class SubscriptionRemovedState
        {
            /// <summary>
            /// Captures the reader and the removed nodes so that a Func&lt;object[]&gt; over
            /// GetArguments can be passed to InvokeCallback.
            /// </summary>
            public ScriptNodeReader reader = null!;
            public IEnumerable<ICodabixNode> nodes = null!;
            public Func<ICodabixNode, object>? valueSelector;
        }
    }
}
