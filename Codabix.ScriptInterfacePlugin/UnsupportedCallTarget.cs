/*
 * A native function that always fails: any late-bound call throws a JavaScript TypeError with a
 * looked-up message, whatever the arguments.
 */
using Jurassic;
using Jurassic.Library;
using System.Runtime.CompilerServices;

internal sealed partial class UnsupportedCallTarget : GenericNativeFunction<TypeMemberModule.TypeMemberHandle>
{
    protected override object CallLateBoundCore(object thisObject, params object[] argumentValues)
    {
        throw new JavaScriptException(ErrorType.TypeError, StringLookup.Get(2120454193));
    }
}
