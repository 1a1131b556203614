/*
 * Builds a script object that groups network features: Connect and Close callbacks, two sealed
 * sub-objects for a bridge and for ping, and an HTTP host. The HTTP host is created once per
 * module, kept in a field and registered as a member.
 */
using System;
using Jurassic.Library;

internal sealed partial class NetworkModule : ObjectInstance
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly ScriptRuntime runtime;

    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly HttpContextHost httpHost;

    public NetworkModule(ScriptRuntime runtime)
        : base(runtime.GetEngineObject().GetScriptEngine())
    {
        this.runtime = runtime;
        // The HTTP host must exist before the final DefineMember call that registers it.
        this.httpHost = new HttpContextHost(this.runtime);
        runtime.DefineMember((ObjectInstance)this, StringLookup.Get(2120451260), new Func<object, object[], object>(Connect), 2);
        // Close passes an extra true flag to DefineMember, which Connect does not.
        runtime.DefineMember((ObjectInstance)this, StringLookup.Get(2120451284), new Func<object, object[], object>(Close), 1, true);
        // PropertyAttributes.Sealed keeps script code from deleting or reconfiguring the
        // sub-object property.
        DefineProperty(StringLookup.Get(2120451306), new PropertyDescriptor(new NetworkBridge(runtime), PropertyAttributes.Sealed), true);
        DefineProperty(StringLookup.Get(2120451323), new PropertyDescriptor(new PingObject(runtime), PropertyAttributes.Sealed), true);
        runtime.DefineMember((ObjectInstance)this, StringLookup.Get(2120451342), httpHost);
    }

    private sealed class ModuleBinding
    {
        public NetworkModule Owner;

        public string Name;

        public FunctionInstance Function;

        public PathRoute.RouteDescriptor Descriptor;
    }
}
