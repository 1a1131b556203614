using System;
using Jurassic.Library;

internal sealed partial class StreamPrototype : ObjectInstance
{
    private readonly ScriptRuntime r_runtime;

    public StreamPrototype(ScriptRuntime r_engine) : base(r_engine.GetSession().GetObjectPrototype())
    {
        r_runtime = r_engine;
        r_engine.DefineMember(this, StringLookup.beb(2120465760), new Func<object, object[], object>(OpenFile), 1, true, null);
        r_engine.DefineMember(this, StringLookup.beb(2120465778), new Func<object, object[], object>(CreateFile), 2, true, null);
        r_engine.DefineMember(this, StringLookup.beb(2120465796), new Func<object, object[], object>(DeleteFile), 1, true, null);
    }
}
