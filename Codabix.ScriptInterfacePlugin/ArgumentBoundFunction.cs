/*
 * Exposes a four-argument native function to scripts. Late-bound calls have their raw arguments
 * unpacked into four positional values and forwarded to CallCore.
 */
using Jurassic;

internal sealed partial class ArgumentBoundFunction : GenericNativeFunction<ConfigBinding.NodeStructureItem>
{
    private readonly NodeScriptObject2 owner;

    public ArgumentBoundFunction(NodeScriptObject2 scriptObject, UnsupportedCallTarget target, ConfigBinding binding)
        : base(scriptObject.GetRuntime(), target, binding, StringLookup.beb(2120455262), 4)
    {
        owner = scriptObject;
    }

    protected override object CallLateBoundCore(object thisObject, params object[] arguments)
    {
        var argumentList = new ArgumentList(arguments);
        argumentList.Unpack(out object first, out object second, out object third, out object fourth);
        // A null receiver is replaced by Undefined.Value, so CallCore always gets a script value
        // for this.
        return CallCore(first, second, third, fourth, thisObject ?? Undefined.Value);
    }
}
