internal sealed partial class ExpressionOperation : Operation
{
	/// <summary>
	/// Stores a command id and a TableKind alongside the base when value.
	/// </summary>
	readonly string _commandId;
	readonly TableKind _kind;

	public ExpressionOperation(string when, string commandId, TableKind kind)
		: base(when)
	{
		_commandId = commandId;
		_kind = kind;
	}
}
