/*
 * An operation that targets a node path, built in the constructor, and compares using the given
 * CompareOperator.
 */
using Codabix;

internal sealed partial class NodePathOperation : Operation
{
	readonly CompareOperator _operator;
	private string? _sourceProviderName;
	private string? _sourcePath;
	private string? _targetPath;
	readonly CodabixNodePath _nodePath;
	private ICodabixNode? _targetNode;

	public NodePathOperation(string when, string? sourceProvider, string? sourcePath, CompareOperator compareOperator)
		: base(when)
	{
		_nodePath = new CodabixNodePath(sourcePath);

		// With a provider, the path built from sourcePath is replaced by a prefixed provider name
		// combined with GetSourcePath().
		if (sourceProvider != null)
			_nodePath = CodabixNodePath.Combine((CodabixNodePath)(StringTable.Get(-1632505649) + sourceProvider), GetSourcePath());

		_operator = compareOperator;
	}
}
