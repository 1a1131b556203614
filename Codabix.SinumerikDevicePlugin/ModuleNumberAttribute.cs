/*
 * Lets a module carry one integer, kept in a read-only field hidden from debugger views; at most
 * one per module, not inherited.
 */
using System;
using System.Diagnostics;

[AttributeUsage(
    AttributeTargets.Module,
    AllowMultiple = false,
    Inherited = false)]
internal sealed class ModuleNumberAttribute : Attribute
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    public readonly int Version;

    public ModuleNumberAttribute(int version)
    {
        Version = version;
    }
}
