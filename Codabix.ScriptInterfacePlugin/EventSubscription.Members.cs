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

    public ScriptRuntime GetRuntime() => r_runtime;

    public FunctionInstance GetFunction() => r_function;

    public bool IsAlive() => !r_isCancelled && r_runtime.IsActive();

    public bool IsActive() => IsAlive();

    public bool IsScriptingAvailable() => IsAlive();

    public Func<FunctionInstance, object[], object> Invoker
    {
        get => r_invoker;
        set => r_invoker = value;
    }

    public Func<FunctionInstance, object[], object> Callback
    {
        get => r_invoker;
        set => r_invoker = value;
    }

    /// <summary>Calls the function (or the invoker) in the session; an error the script does not catch stops the script.</summary>
    public object Invoke(object[] arguments)
    {
        if (!IsAlive() || r_isInvoking && !r_option)
        {
            return Undefined.Value;
        }
        return r_runtime.GetSession().Invoke(() =>
        {
            r_isInvoking = true;
            try
            {
                if (r_invoker != null)
                {
                    return r_invoker(r_function, arguments);
                }
                return r_function.Call(r_runtime.GetSession().GetEngine().Global, arguments);
            }
            finally
            {
                r_isInvoking = false;
            }
        });
    }

    public object Invoke(Func<object[]> arguments) => Invoke(arguments());

    public void Release()
    {
        if (r_isCancelled)
        {
            return;
        }
        r_isCancelled = true;
        r_runtime.RemoveSubscription(this);
        r_onRemove?.Invoke();
    }
}
