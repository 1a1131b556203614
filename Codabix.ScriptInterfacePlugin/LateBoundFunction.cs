/*
 * Script function over a node object that boxes wrapped host objects. It uses the node's runtime,
 * the given host prototype, a name from StringLookup and a declared length of 1.
 */
using Jurassic;

internal sealed partial class LateBoundFunction : GenericNativeFunction<ScriptHostObject.ObjectWrapper>
{
    [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly NodeScriptObject2 nodeObject;

    public LateBoundFunction(NodeScriptObject2 nodeObject, ScriptHostObject prototype)
        : base(nodeObject.GetRuntime(), null, prototype, StringLookup.Get(2120455193), 1)
    {
        this.nodeObject = nodeObject;
    }

    /// <summary>
    /// Only the first argument is used. A null this value is replaced by Undefined.Value, so
    /// CreateFromArgument receives Undefined rather than null.
    /// </summary>
    protected override object CallLateBoundCore(object thisObject, params object[] argumentValues)
    {
        object argument = new ArgumentList(argumentValues).GetFirst();
        return CreateFromArgument(argument, thisObject ?? Undefined.Value);
    }

    private sealed class LateBoundTarget
    {
        public global::Codabix.CodabixObject Target;
    }

    private sealed class LateBoundResult
    {
        public BoxedValue<TypePrototype.TypeWrapper> Result;
    }
}
