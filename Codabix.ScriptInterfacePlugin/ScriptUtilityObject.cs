/*
 * A script object built on the session's object prototype that exposes five logging members. Each
 * member is registered through the runtime with a handler receiving the this-value and an argument
 * array. LogWithCategory is registered with the count 2, while each of the other four members gets
 * 1.
 */
using System;
using Codabix;
using Jurassic;
using Jurassic.Library;

internal sealed partial class ScriptUtilityObject : ObjectInstance {

    private readonly ScriptRuntime runtime;
    public ScriptUtilityObject (ScriptRuntime runtime) : base (runtime.GetSession().GetObjectPrototype()) {
        this.runtime = runtime;
        this.runtime.DefineMember(this, StringLookup.beb(2120451141), new Func<object, object [],
object> (LogWithCategory), 2, true, null);
        this.runtime.DefineMember(this, StringLookup.beb(2120451147), new Func<object, object [],
object> (LogInfo), 1, true, null);
        this.runtime.DefineMember(this, StringLookup.beb(2120451162), new Func<object, object [],
object> (LogWarning), 1, true, null);
        this.runtime.DefineMember(this, StringLookup.beb(2120451180), new Func<object, object
[], object> (LogError), 1, true, null);
        this.runtime.DefineMember(this, StringLookup.beb(2120451197), new Func<object, object
[], object> (LogDebug), 1, true, null);
    }
}
