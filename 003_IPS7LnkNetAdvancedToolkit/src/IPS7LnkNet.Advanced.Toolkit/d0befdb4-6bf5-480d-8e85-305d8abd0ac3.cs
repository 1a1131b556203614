using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;
using IPS7Lnk.Advanced.S7;
using IPS7Lnk.Advanced.S7.Models;
using IPS7Lnk.Advanced.S7.Requests;
using IPS7Lnk.Advanced.S7.Responses;

internal abstract partial class AbstractBlock
{
	protected AbstractBlock(int number)
	{
		this.number = number;
	}

	protected AbstractBlock(int number, PlcDeviceType deviceType) : this(number)
	{
		this.deviceType = deviceType;
	}

	public override string ToString()
	{
		return string.Format("{0}: #{1}", this.GetTypeName(), this.number);
	}

	private int number;

	private PlcDeviceType deviceType;
}
