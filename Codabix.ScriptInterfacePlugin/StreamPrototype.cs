/*
 * Script prototype based on the session's object prototype. It exposes OpenFile, CreateFile and
 * DeleteFile as members through the cached runtime, with declared lengths of one, two and one.
 */
using System;
using Jurassic.Library;

internal sealed partial class StreamPrototype : ObjectInstance
{
    private readonly ScriptRuntime runtime;

    public StreamPrototype(ScriptRuntime runtime) : base(runtime.GetSession().GetObjectPrototype())
    {
        this.runtime = runtime;
        runtime.DefineMember(this, StringLookup.beb(2120465760), new Func<object, object[], object>(OpenFile), 1, true, null);
        runtime.DefineMember(this, StringLookup.beb(2120465778), new Func<object, object[], object>(CreateFile), 2, true, null);
        runtime.DefineMember(this, StringLookup.beb(2120465796), new Func<object, object[], object>(DeleteFile), 1, true, null);
    }
}
