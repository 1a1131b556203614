/*
 * Marks a module with an integer version, at most once and not inherited.
 */
using System;

[AttributeUsage(AttributeTargets.Module, Inherited = false, AllowMultiple = false)]
internal sealed class ModuleVersionAttribute : Attribute
{
    public readonly int Version;
    public ModuleVersionAttribute(int version) { Version = version; }
}
