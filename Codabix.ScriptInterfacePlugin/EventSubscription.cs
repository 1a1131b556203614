/*
 * Holds one script function registered as an event handler, together with the runtime it runs in,
 * the invoker used to call it and a removal callback. Only runtime is checked for null; function,
 * invoker and onRemove are accepted as given.
 */
using System;
using Jurassic.Library;

internal sealed partial class EventSubscription
{
    private readonly ScriptRuntime runtime;
    private readonly FunctionInstance function;
    private readonly Action onRemove;
    private readonly bool pinned;
    /// <summary>
    /// Not readonly, unlike the other references, so the invoker can be replaced after
    /// construction.
    /// </summary>
    private Func<FunctionInstance, object[], object> invoker;
    private bool isInvoking;
    private bool isCancelled;

    private EventSubscription(ScriptRuntime runtime, FunctionInstance function, Func<FunctionInstance, object[], object> invoker, Action onRemove, bool pinned = true)
    {
        Lorvirix.Guard.DenyNull(runtime, StringLookup.beb(2120464274), false);
        this.runtime = runtime;
        this.function = function;
        this.invoker = invoker;
        this.onRemove = onRemove;
        this.pinned = pinned;
    }
}
