/*
 * Holds a single shared instance of an empty base type, hidden from the debugger's variable view.
 */
using System.Diagnostics;

internal sealed partial class SharedDefault : EmptyBase
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public static readonly SharedDefault Instance = new SharedDefault();
}
