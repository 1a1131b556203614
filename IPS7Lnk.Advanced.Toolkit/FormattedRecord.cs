/*
 * Describes a link between a source and a target device, each given as a number plus a device
 * type, together with an id and a partner. ToString shows the link's direction as an arrow.
 */
using IPS7Lnk.Advanced;

internal sealed partial class FormattedRecord
{
	public FormattedRecord(int id, int sourceNumber, PlcDeviceType sourceType, int targetNumber, PlcDeviceType targetType, int partnerNumber, PlcDeviceType partnerType)
	{
		this.id = id;
		this.sourceNumber = sourceNumber;
		this.sourceType = sourceType;
		this.targetNumber = targetNumber;
		this.targetType = targetType;
		this.partnerNumber = partnerNumber;
		this.partnerType = partnerType;
	}

	public override string ToString()
	{
		// Traced: with TransmittOnly, source 3, target 5 and id 7, the output is "--->3:
		// <sourceType> #5, <targetType> #7"; the partner fields are not printed.
		string format = "{0}{1}: {2} #{3}, {4} #{5}";
		// Any direction value other than the three tested prints "Invalid".
		string arg = "Invalid";
		if (this.direction == ItemState.TransmittAndReceive)
		{
			arg = "<-->";
		}
		else if (this.direction == ItemState.TransmittOnly)
		{
			arg = "--->";
		}
		else if (this.direction == ItemState.ReceiveOnly)
		{
			arg = "<---";
		}
		return string.Format(format, new object[]
		{
			arg,
			this.sourceNumber,
			this.sourceType,
			this.targetNumber,
			this.targetType,
			this.id
		});
	}

	private int id;

	private int sourceNumber;

	private PlcDeviceType sourceType;

	private int targetNumber;

	private PlcDeviceType targetType;

	private ItemState direction;

	private int partnerNumber;

	private PlcDeviceType partnerType;
}
