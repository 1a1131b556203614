/*
 * Base for numbered block records: stores a number and, through the second constructor, a device
 * type; ToString joins GetTypeName's text with "#" and the number.
 */
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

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
