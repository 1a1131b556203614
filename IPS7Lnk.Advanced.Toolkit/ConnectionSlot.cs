internal sealed partial class ConnectionSlot
{
	private int index;

	private LabeledValue label;

	private int size;

	private DataTypeCode dataType;

	/// <summary>
	/// Private and empty, so only code within this class can create instances.
	/// </summary>
	private ConnectionSlot()
	{
	}
}
