/// <summary>
/// Value type holding an int id, a DateTime timestamp and a long sequence, each private and hidden
/// from debugger variable views.
/// </summary>
internal struct CounterEntry
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private int id;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private System.DateTime timestamp;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private long sequence;
}
