internal sealed partial class ExpressionOperation : Operation
{
	readonly string _expression;
	readonly TableKind _tableKind;

	public ExpressionOperation(string jobId, string expression, TableKind tableKind)
		: base(jobId)
	{
		_expression = expression;
		_tableKind = tableKind;
	}
}
