using System;
using Codabix;
using Jurassic;
using Jurassic.Library;

internal sealed partial class ScriptUtilityObject : ObjectInstance {

    private readonly ScriptRuntime runtime;
    public ScriptUtilityObject (ScriptRuntime runtime) : base (runtime.xc().adt()) {
        this.runtime = runtime;
        this.runtime.xa (this, StringLookup.beb(2120451141), new Func<object, object [],
object> (ov), 2, true, null);
        this.runtime.xa (this, StringLookup.beb(2120451147), new Func<object, object [],
object> (ow), 1, true, null);
        this.runtime.xa (this, StringLookup.beb(2120451162), new Func<object, object [],
object> (ox), 1, true, null);
        this.runtime.xa (this, StringLookup.beb(2120451180), new Func<object, object
[], object> (oy), 1, true, null);
        this.runtime.xa (this, StringLookup.beb(2120451197), new Func<object, object
[], object> (oz), 1, true, null);
    }
}
