/*
 * Script object that defines three properties typed over TypeMemberHandle, each read through its
 * own getter and defined through the NodeScriptObject2's runtime, which it keeps in a field.
 * TypeMemberHandle is an abstract base that holds one CodabixTypeMember for its subclasses.
 */
using Codabix;
using Jurassic.Library;

internal sealed partial class TypeMemberModule : ObjectInstance
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private readonly ScriptRuntime runtime;

    public TypeMemberModule(NodeScriptObject2 nodeScriptObject)
        : base(nodeScriptObject.Engine)
    {
        runtime = nodeScriptObject.GetRuntime();
        runtime.DefineProperty<TypeMemberHandle>(this, StringLookup.Get(2120452104), GetFirstProperty, null, true);
        runtime.DefineProperty<TypeMemberHandle>(this, StringLookup.Get(2120452127), GetSecondProperty, null, true);
        runtime.DefineProperty<TypeMemberHandle>(this, StringLookup.Get(2120452141), GetThirdProperty, null, true);
    }

    public abstract partial class TypeMemberHandle
    {
        private readonly CodabixTypeMember member;

        protected TypeMemberHandle(CodabixTypeMember typeMember)
        {
            member = typeMember;
        }
    }
}
