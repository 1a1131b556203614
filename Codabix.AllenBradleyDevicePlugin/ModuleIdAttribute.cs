/*
 * Attribute for a module, allowed at most once, carrying one integer Id.
 */
using System;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed class ModuleIdAttribute : Attribute
{
    public readonly int Id;

    public ModuleIdAttribute(int id)
    {
        Id = id;
    }
}
