using System;
using Jurassic.Library;

internal sealed partial class EventSubscription
{
    private readonly ScriptRuntime r_runtime;
    private readonly FunctionInstance r_function;
    private readonly Action r_onRemove;
    private readonly bool r_option;
    private Func<FunctionInstance, object[], object> r_invoker;
    private bool r_isInvoking;
    private bool r_isCancelled;

    private EventSubscription(ScriptRuntime r_scriptRuntime, FunctionInstance r_callback, Func<FunctionInstance, object[], object> r_callInvoker, Action r_removeAction, bool r_flag = true)
    {
        Lorvirix.Guard.DenyNull(r_scriptRuntime, StringLookup.beb(2120464274), false);
        r_runtime = r_scriptRuntime;
        r_function = r_callback;
        r_invoker = r_callInvoker;
        r_onRemove = r_removeAction;
        r_option = r_flag;
    }
}
