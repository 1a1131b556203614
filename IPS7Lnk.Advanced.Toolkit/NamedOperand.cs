/*
 * Typed address with a name, a type code and optionally a region, all passed unchanged to
 * TypedAddress.
 */
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

internal class NamedOperand : TypedAddress
{
	public NamedOperand(string name, PlcTypeCode type) : base(name, type)
	{
	}

	public NamedOperand(string name, PlcTypeCode type, string region) : base(name, type, region)
	{
	}
}
