/*
 * Exposes host functions to scripts as a Jurassic object whose prototype is the host's object
 * prototype. The constructor registers two native methods, each declared with one parameter, under
 * names resolved through StringLookup.
 */
using Jurassic;
using Jurassic.Library;
using System;
using System.Diagnostics;

internal sealed partial class HostFunctionsObject : ObjectInstance
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly ScriptRuntime runtime;

    public HostFunctionsObject(ScriptRuntime runtime) : base(runtime.GetHost().GetObjectPrototype())
    {
        this.runtime = runtime;
        runtime.DefineMethod(this, StringLookup.Get(2120454182), new Func<object, object[], object>(GetEnvironmentVariable), 1, false, null);
        runtime.DefineMethod(this, StringLookup.Get(2120454382), new Func<object, object[], object>(GetBytes), 1, false, null);
    }
}
