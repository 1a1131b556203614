using Jurassic.Library;

/// <summary>The script's node API (<c>codabix</c>): the root object the node, type, blob and value objects hang on.</summary>
internal sealed partial class NodeScriptObject2 : ObjectInstance
{
    private readonly ScriptRuntime runtime;

    public NodeScriptObject2(ScriptRuntime runtime)
        : base(runtime.GetEngineObject().GetObjectPrototype())
    {
        this.runtime = runtime;
        InitializeMembers();
    }

    public ScriptRuntime GetRuntime() => runtime;

    public ScriptRuntime GetRealm() => runtime;

    partial void InitializeMembers();
}
