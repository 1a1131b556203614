/*
 * Abstract node bound to one Codabix node, fixed at construction.
 */
using Codabix;

internal abstract partial class NodeRecord : NodeBase
{
	readonly ICodabixNode _node;

	protected NodeRecord(string tracePrefix, ICodabixNode node)
		: base(tracePrefix)
	{
		_node = node;
	}
}
