using Jurassic;
using Jurassic.Library;
using System;
using System.Diagnostics;

internal sealed partial class HostFunctionsObject : ObjectInstance
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ScriptRuntime _Runtime;

    public HostFunctionsObject(ScriptRuntime runtime) : base(runtime.GetHost().GetObjectPrototype())
    {
        _Runtime = runtime;
        runtime.DefineMethod(this, StringLookup.Get(2120454182), new Func<object, object[], object>(HostFunction1), 1, false, null);
        runtime.DefineMethod(this, StringLookup.Get(2120454382), new Func<object, object[], object>(HostFunction2), 1, false, null);
    }
}
