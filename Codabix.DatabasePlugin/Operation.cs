using Codabix;

internal abstract partial class Operation
{
	readonly string _jobId;

	protected Operation(string jobId)
	{
		_jobId = jobId;
	}

	public abstract object Evaluate(QueryContext scope, ICodabixNodeLock lock_, CodabixNodeValue value);
}
