/*
 * Base for native script functions whose results are BoxedValue<T> objects tied to a prototype.
 * CreateResult chooses that prototype. If an instance is given, it must descend from this
 * function's prototype and its own prototype is used; otherwise the function's prototype is used.
 */
using System;
using Jurassic;
using Jurassic.Library;

internal abstract class GenericNativeFunction<T> : NativeFunction
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    protected readonly ScriptRuntime engine;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly ObjectInstance prototype;

    /// <summary>
    /// When baseFunction is null, the engine's Function.InstancePrototype becomes the base.
    /// </summary>
    public GenericNativeFunction(ScriptRuntime runtime, FunctionInstance baseFunction, ObjectInstance prototype, string name, int length)
        : base(baseFunction ?? ((FunctionInstance)runtime.GetEngineObject().GetScriptEngine().Function).InstancePrototype, prototype, name, length, true)
    {
        this.engine = runtime;
        this.prototype = prototype;
    }

    public ObjectInstance GetPrototype()
    {
        return this.prototype;
    }

    public BoxedValue<T> CreateResult(Func<T> valueFactory, object instance)
    {
        ObjectInstance resultPrototype;
        // Any non-null instance is checked first, so a foreign object throws before valueFactory
        // runs.
        if (instance != null)
        {
            EnsureInstance(instance);
            resultPrototype = ((ObjectInstance)instance).Prototype;
        }
        else
        {
            resultPrototype = GetPrototype();
        }

        return new BoxedValue<T>(resultPrototype, valueFactory());
    }

    private void EnsureInstance(object value)
    {
        if (!IsInstance(value))
        {
            throw new JavaScriptException(ErrorType.TypeError, StringLookup.Get(2120465812));
        }
    }

    /// <summary>
    /// The walk starts at the value's prototype, not the value itself. If o.Prototype is P, then o
    /// passes; P itself passes only if P's own chain reaches P. A value that is not an
    /// ObjectInstance becomes null and returns false.
    /// </summary>
    private bool IsInstance(object value)
    {
        ObjectInstance current = value as ObjectInstance;
        do
        {
            current = current?.Prototype;
            if (current == null)
            {
                return false;
            }
        }
        while ((object)current != GetPrototype());

        return true;
    }
}
