using System;
using Jurassic;
using Jurassic.Library;

// A script function held by the runtime (an event listener, a timer, a handler): calls go through the session's lock;
// Release ends it (and runs its remove action).
internal sealed partial class EventSubscription
{
    public static EventSubscription Create(ScriptRuntime runtime, FunctionInstance function, Func<FunctionInstance, object[], object> invoker, Action onRemove, bool pinned)
    {
        var subscription = new EventSubscription(runtime, function, invoker, onRemove, pinned);
        runtime.AddSubscription(subscription, pinned);
        return subscription;
    }

    public static EventSubscription Create(ScriptRuntime runtime, FunctionInstance function, Action invoker, bool pinned)
    {
        return Create(runtime, function, (f, arguments) =>
        {
            invoker();
            return Undefined.Value;
        }, null, pinned);
    }

    public static EventSubscription CreateScriptHolder(ScriptRuntime runtime, FunctionInstance function, Func<FunctionInstance, object[], object> invoker, Action onRemove, bool pinned)
    {
        return Create(runtime, function, invoker, onRemove, pinned);
    }

    public ScriptRuntime GetRuntime() => runtime;

    public FunctionInstance GetFunction() => function;

    public bool IsAlive() => !isCancelled && runtime.IsActive();

    public bool IsActive() => IsAlive();

    public bool IsScriptingAvailable() => IsAlive();

    public Func<FunctionInstance, object[], object> Invoker
    {
        get => invoker;
        set => invoker = value;
    }

    public Func<FunctionInstance, object[], object> Callback
    {
        get => invoker;
        set => invoker = value;
    }

    /// <summary>Calls the function (or the invoker) in the session; an error the script does not catch stops the script.</summary>
    public object Invoke(object[] arguments)
    {
        if (!IsAlive() || isInvoking && !pinned)
        {
            return Undefined.Value;
        }
        return runtime.GetSession().Invoke(() =>
        {
            isInvoking = true;
            try
            {
                if (invoker != null)
                {
                    return invoker(function, arguments);
                }
                return function.Call(runtime.GetSession().GetEngine().Global, arguments);
            }
            finally
            {
                isInvoking = false;
            }
        });
    }

    public object Invoke(Func<object[]> arguments) => Invoke(arguments());

    public void Release()
    {
        if (isCancelled)
        {
            return;
        }
        isCancelled = true;
        runtime.RemoveSubscription(this);
        onRemove?.Invoke();
    }
}
