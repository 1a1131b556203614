using System;
using Jurassic.Library;

internal sealed partial class ContextMenuPrototype : ObjectInstance
{
    private readonly ScriptRuntime r_runtime;

    public ContextMenuPrototype(ScriptRuntime r_engine) : base(r_engine.GetSession().GetObjectPrototype())
    {
        r_runtime = r_engine;
        r_engine.DefineMember(this, StringLookup.beb(2120453633), new Func<object, object[], object>(AddAction), 2, true, null);
        r_engine.DefineMember(this, StringLookup.beb(2120453677), new Func<object, object[], object>(RemoveActions), 2, true, null);
    }
}
