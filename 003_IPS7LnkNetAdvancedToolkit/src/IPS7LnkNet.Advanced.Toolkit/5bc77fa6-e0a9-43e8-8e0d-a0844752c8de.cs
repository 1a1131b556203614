using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.S7;
using IPS7Lnk.Advanced.S7.Requests;
using IPS7Lnk.Advanced.S7.Responses;

internal class NamedOperand : TypedAddress
{
	public NamedOperand(string name, PlcTypeCode type) : base(name, type)
	{
	}

	public NamedOperand(string name, PlcTypeCode type, string region) : base(name, type, region)
	{
	}
}
