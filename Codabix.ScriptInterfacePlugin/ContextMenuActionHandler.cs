/*
 * Connects a node context-menu action to a script callback. HandleActionAsync takes the script
 * runtime's sync root and packs node, action and a completion source into an ActionState. It then
 * points the subscription's callback at that state and invokes it. The returned task finishes when
 * the state completes its completion source. Two handlers compare equal when they wrap the same
 * script action object.
 */
using Codabix;
using Codabix.NodeConfiguration.ContextMenu;
using Jurassic.Library;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

internal sealed partial class ContextMenuActionHandler : CodabixContextMenuAction, IEquatable<ContextMenuActionHandler>
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly EventSubscription subscription;

    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly ObjectInstance actionObject;

    private ContextMenuActionHandler(EventSubscription eventSubscription, ObjectInstance actionInstance, string name, CodabixContextMenuActionInheritanceFilter? inheritanceFilter)
        : base(name, inheritanceFilter)
    {
        subscription = eventSubscription;
        actionObject = actionInstance;
    }

    public override Task<CodabixContextMenuResult> HandleActionAsync(ICodabixNode node)
    {
        ActionState state = new ActionState();
        state.Node = node;
        state.Action = this;
        Task<CodabixContextMenuResult> task = null;
        state.Host = subscription.GetRuntime();
        // The active check, the state setup and the invocation all run together under the
        // runtime's sync root.
        lock (state.Host.GetContext().GetSyncRoot())
        {
            if (!subscription.IsActive())
            {
                // An inactive subscription yields an already finished task with a null result, and
                // no script runs.
                return Task.FromResult<CodabixContextMenuResult>(null);
            }
            // RunContinuationsAsynchronously keeps awaiters of this task from running inline on
            // the thread that completes it, which may be holding the sync root.
            state.Completion = new TaskCompletionSource<CodabixContextMenuResult>(TaskCreationOptions.RunContinuationsAsynchronously);
            task = state.Completion.Task;
            state.Result = null;
            state.Error = null;
            // Function wraps state.Complete in a new EventSubscription on the same runtime before
            // the invocation starts.
            state.Function = EventSubscription.Create(state.Host, null, new Action(state.Complete), false);
            subscription.Callback = new Func<FunctionInstance, object[], object>(state.Execute);
            subscription.Invoke(Array.Empty<object>());
        }
        if (task != null)
        {
            return task;
        }
        return Task.FromResult<CodabixContextMenuResult>(null);
    }

    public bool Equals(ContextMenuActionHandler other)
    {
        if ((object)other == null)
        {
            return false;
        }
        if (GetType() != other.GetType())
        {
            return false;
        }
        // Identity is only the reference of the wrapped script object; name and inheritance filter
        // are not compared.
        return (object)actionObject == (object)other.actionObject;
    }

    public override bool Equals(object obj)
    {
        ContextMenuActionHandler other;
        if ((other = obj as ContextMenuActionHandler) != null)
        {
            return Equals(other);
        }
        return false;
    }

    public override int GetHashCode()
    {
        EqualityComparer<ObjectInstance> @default = EqualityComparer<ObjectInstance>.Default;
        // The hash uses actionObject alone, the same field that Equals compares.
        return 538568141 + @default.GetHashCode(actionObject);
    }

    private sealed partial class ActionState
    {
        public ScriptRuntime Host;

        public ICodabixNode Node;

        public ContextMenuActionHandler Action;

        public Exception Error;

        public TaskCompletionSource<CodabixContextMenuResult> Completion;

        public CodabixContextMenuResult Result;

        public EventSubscription Function;

        public Action<object> OnResult;

        public Action OnCompleted;

        public Action<object> OnError;
    }
}
