/*
 * Script object whose prototype is a TypeMemberModule and which defines one property read through
 * GetItemValue, keeping the given NodeScriptObject2 in a field.
 */
using Jurassic.Library;

internal sealed partial class ConfigBinding : ObjectInstance
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly NodeScriptObject2 scriptObject;

    public ConfigBinding(NodeScriptObject2 nodeScriptObject, TypeMemberModule prototype)
        : base(prototype)
    {
        scriptObject = nodeScriptObject;
        nodeScriptObject.GetRuntime().DefineProperty<NodeStructureItem>(this, StringLookup.Get(2120463012), GetItemValue, null, false);
    }
}
