using System;
using Jurassic;
using Jurassic.Library;

/// <summary>
/// runtime.handleAsync(promise): a promise whose rejection nothing handles stops the script with its error (as an error
/// the script does not catch).
/// </summary>
internal sealed class ScriptHelperObject : ObjectInstance
{
    private readonly ScriptRuntime runtime;

    public ScriptHelperObject(ScriptRuntime runtime)
        : base(runtime.GetEngineObject().GetObjectPrototype())
    {
        this.runtime = runtime;
        runtime.DefineMember(this, "handleAsync", HandleAsync, 1);
    }

    private object HandleAsync(object thisObject, object[] arguments)
    {
        if (arguments.Length > 0 && arguments[0] is PromiseInstance promise)
        {
            ObjectInstance prototype = Engine.Function.InstancePrototype;
            promise.CallMemberFunction("then", Undefined.Value, new DelegateFunction(prototype, null, string.Empty, 1, (self, values) =>
            {
                object reason = values.Length > 0 ? values[0] : Undefined.Value;
                string message = reason is ErrorInstance error ? error.Message + (error.Stack != null ? "\n" + error.Stack : string.Empty) : TypeConverter.ToString(reason);
                ScriptSession session = runtime.GetSession();
                session.Post(() => session.Fail(new ScriptException(message, reason)));
                return Undefined.Value;
            }));
        }
        return Undefined.Value;
    }
}
