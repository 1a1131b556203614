/*
 * Script prototype based on the session's object prototype. It installs AddAction and
 * RemoveActions as members through the runtime, each with a declared length of two.
 */
using System;
using Jurassic.Library;

internal sealed partial class ContextMenuPrototype : ObjectInstance
{
    private readonly ScriptRuntime runtime;

    public ContextMenuPrototype(ScriptRuntime runtime) : base(runtime.GetSession().GetObjectPrototype())
    {
        this.runtime = runtime;
        runtime.DefineMember(this, StringLookup.beb(2120453633), new Func<object, object[], object>(AddAction), 2, true, null);
        runtime.DefineMember(this, StringLookup.beb(2120453677), new Func<object, object[], object>(RemoveActions), 2, true, null);
    }
}
