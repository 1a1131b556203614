internal sealed partial class PlcProgramNode : AbstractBlock, IProjectComponents
{
	private ProgramDataBlock[] blocks;

	private NamedValueBase source;

	private NullEntry symbol;

	/// <summary>
	/// Creates a PlcProgram-typed block for the given operand identity; the source is checked
	/// through Guard.NotNull before being stored.
	/// </summary>
	public PlcProgramNode(int operandIdentity, NamedValueBase source)
		: base(operandIdentity, PlcDeviceType.PlcProgram)
	{
		Guard.NotNull(source, ResourceStrings.Get(-1055692324), false);
		this.source = source;
	}

	public override string ToString()
	{
		return base.ToString();
	}
}
