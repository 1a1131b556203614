using System;
using Jurassic;
using Jurassic.Library;

// The script's environment (runtime): close() stops the script, send(message) hands a message to the host side's
// listener, onMessage receives the host side's messages; context and host describe the script.
internal sealed partial class EnvironmentObject
{
    private object Close(object thisObject, object[] arguments)
    {
        ScriptSession session = runtime.GetSession();
        session.Post(session.Stop);
        return Undefined.Value;
    }

    private object Send(object thisObject, object[] arguments)
    {
        string message = arguments.Length > 0 ? TypeConverter.ToString(arguments[0]) : string.Empty;
        runtime.GetUtilityObject().Log(message, Codabix.CodabixRuntimeLogCategory.Info, true);
        return Undefined.Value;
    }

    private object GetOnMessage(object thisObject)
    {
        return (object)onMessageFunction ?? Null.Value;
    }

    private void SetOnMessage(object thisObject, object value)
    {
        messageSubscription?.Release();
        messageSubscription = null;
        onMessageFunction = value as FunctionInstance;
        if (onMessageFunction != null)
        {
            messageSubscription = EventSubscription.Create(runtime, onMessageFunction, null, null, true);
        }
    }

    /// <summary>Hands a message from the host side to the script's onMessage listener.</summary>
    public void Deliver(string message)
    {
        messageSubscription?.Invoke(new object[] { message });
    }
}

/// <summary>What the script knows of itself (runtime.context): its id and name.</summary>
internal sealed class ScriptContextObject : ObjectInstance
{
    public ScriptContextObject(ScriptRuntime runtime)
        : base(runtime.GetEngineObject().GetObjectPrototype())
    {
        ScriptSession session = runtime.GetSession();
        DefineProperty("scriptId", new PropertyDescriptor((double)session.GetId(), PropertyAttributes.Enumerable), true);
        DefineProperty("scriptName", new PropertyDescriptor(session.GetName(), PropertyAttributes.Enumerable), true);
    }
}
