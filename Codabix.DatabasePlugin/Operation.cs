/*
 * Base for operations that store a when string and evaluate against a context, lock and node
 * value.
 */
using Codabix;

internal abstract partial class Operation
{
	readonly string _when;

	protected Operation(string when)
	{
		_when = when;
	}

	public abstract object Evaluate(QueryContext scope, ICodabixNodeLock lock_, CodabixNodeValue value);
}
