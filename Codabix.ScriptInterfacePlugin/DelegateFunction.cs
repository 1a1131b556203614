/*
 * Adapts a .NET delegate into a script-callable native function. Each late-bound call passes the
 * receiver and the raw argument array straight to the stored callback and returns its result.
 */
using System;
using Jurassic.Library;

internal sealed class DelegateFunction : NativeFunction
{
    private readonly Func<object, object[], object> function;

    public DelegateFunction(ObjectInstance prototype, ObjectInstance instancePrototype, string name, int length, Func<object, object[], object> callback, bool isConstructor = true)
        : base(prototype, instancePrototype, name, length, isConstructor)
    {
        // Rejected here so a call can never reach a null delegate.
        function = callback ?? throw new ArgumentNullException(StringLookup.beb(2120451241));
    }

    protected override object CallLateBoundCore(object thisObject, params object[] arguments)
    {
        return function(thisObject, arguments);
    }
}
