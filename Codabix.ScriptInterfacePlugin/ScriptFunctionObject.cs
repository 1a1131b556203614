/*
 * A script object built on the given prototype, whose constructor takes the owner's runtime and
 * registers a single property served by GetResult.
 */
using System;
using System.Net.WebSockets;
using Codabix;
using Codabix.Web;
using Jurassic;
using Jurassic.Library;

internal sealed partial class ScriptFunctionObject : ObjectInstance {

    private readonly ScriptRuntime runtime;
    public ScriptFunctionObject (NodeScriptObject2 owner, TypeMemberModule prototype) : base (prototype) {
        this.runtime = owner.GetRuntime();
        this.runtime.DefineProperty<ScriptValue>(this, StringLookup.beb(2120455675), new Func<ScriptValue, object> (GetResult), null, true);
    }
}
