/*
 * Typed address with the fixed name "System/Warmstart" and a caller-chosen type code.
 */
using IPS7Lnk.Advanced;

internal sealed class TypedElement : TypedAddress
{
	public TypedElement(PlcTypeCode type) : base("System/Warmstart", type)
	{
	}
}
