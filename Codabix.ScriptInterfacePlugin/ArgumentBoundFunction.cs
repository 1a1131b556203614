using Jurassic;

internal sealed partial class ArgumentBoundFunction : GenericNativeFunction<ConfigBinding.NodeStructureItem>
{
    private readonly NodeScriptObject2 r_owner;

    public ArgumentBoundFunction(NodeScriptObject2 r_scriptObject, UnsupportedCallTarget r_target, ConfigBinding r_binding)
        : base(r_scriptObject.GetRuntime(), r_target, r_binding, StringLookup.beb(2120455262), 4)
    {
        r_owner = r_scriptObject;
    }

    protected override object CallLateBoundCore(object r_thisObject, params object[] r_arguments)
    {
        var argumentList = new ArgumentList(r_arguments);
        argumentList.Unpack(out object first, out object second, out object third, out object fourth);
        return CallCore(first, second, third, fourth, r_thisObject ?? Undefined.Value);
    }
}
