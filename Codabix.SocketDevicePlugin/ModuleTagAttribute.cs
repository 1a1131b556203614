/*
 * Attribute holding one integer version, allowed at most once per module.
 */
using System;

[AttributeUsage(AttributeTargets.Module, AllowMultiple = false, Inherited = false)]
internal sealed class ModuleTagAttribute : Attribute
{
	public readonly int Version;

	public ModuleTagAttribute(int version)
	{
		this.Version = version;
	}
}
