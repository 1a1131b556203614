/*
 * Named address whose type is unknown at construction, optionally bound to a PLC operand; ToString
 * shows the name, the operand and the parameter.
 */
using IPS7Lnk.Advanced;

internal sealed partial class OperandReference : TypedAddress
{
	public OperandReference(string name) : base(name, PlcTypeCode.Unknown)
	{
		this.parser = new OperandParser();
	}

	public OperandReference(string name, PlcOperand operand) : this(name)
	{
		this.operand = operand;
	}

	public override string ToString()
	{
		// Without an operand, "???" is shown, and a null or empty parameter gives "NoParameter";
		// for example, "X: ???, NoParameter".
		string text = "???";
		if (this.GetOperand() != null)
		{
			text = this.GetOperand().ToString();
		}
		if (string.IsNullOrEmpty(this.GetParameter()))
		{
			return string.Format("{0}: {1}, NoParameter", this.GetName(), text);
		}
		return string.Format("{0}: {1}, Param: {2}", new object[]
		{
			this.GetName(),
			text,
			this.GetParameter()
		});
	}

	private readonly PlcOperand operand;

	private readonly OperandParser parser;
}
