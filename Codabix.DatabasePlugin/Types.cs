using Codabix;

/// <summary>What made a query raise its Changed event.</summary>
internal enum Phase
{
	Interval,
	ValueChanged,
}

/// <summary>The operator of an event's option (node value [operator] when).</summary>
internal enum CompareOperator
{
	Equal,
	NotEqual,
	Less,
	LessOrEqual,
	Greater,
	GreaterOrEqual,
	Contains,
}

/// <summary>A node an event writes when its run is aborted.</summary>
internal abstract class NodeLinkBase
{
	public abstract void Apply(ICodabixNodeLock nodeLock);
}

/// <summary>A query that binds a node: the result field named like the query's id is written to it.</summary>
internal class NodeBinding : NodeRecord
{
	public NodeBinding(string id, ICodabixNode node)
		: base(id, node)
	{
	}
}
