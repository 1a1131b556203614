/*
 * Defines an attribute that can be placed at most once on a module and is not inherited; it
 * carries one integer, which the constructor stores unchanged in a field hidden from the debugger.
 */
using System;

#nullable enable

[AttributeUsage(
    AttributeTargets.Module,
    AllowMultiple = false,
    Inherited = false
)]
internal sealed class ModuleMarkerAttribute : Attribute
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    public readonly int Value;

    public ModuleMarkerAttribute(int value)
    {
        Value = value;
    }
}
