using Codabix;
using Jurassic.Library;

/// <summary>The prototype of node identifiers in scripts (node.identifier): toString() gives the identifier's text.</summary>
internal sealed partial class NodeIdentifierObject
{
    public NodeIdentifierObject(ScriptRuntime runtime)
        : base(runtime.GetEngineObject().GetObjectPrototype())
    {
        runtime.DefineFunction<NodeIdentifierWrapper>(this, "toString", (wrapper, arguments) => wrapper.GetIdentifier().ToString(), 0, false);
    }

    public readonly partial struct NodeIdentifierWrapper
    {
        public CodabixNodeIdentifier GetIdentifier() => identifier;
    }
}
