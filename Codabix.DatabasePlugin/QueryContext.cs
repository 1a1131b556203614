/*
 * Ties a node, its Phase and the owning SyncSession together.
 */
using System;
using Codabix;

internal sealed partial class QueryContext
{
	private readonly NodeBase _node;
	private readonly Phase _phase;
	private readonly SyncSession _scope;
	/// <summary>
	/// Records the UTC time at which this context object was created.
	/// </summary>
	private readonly DateTime _startTime = DateTime.UtcNow;

	public QueryContext(NodeBase node, Phase phase, SyncSession scope)
	{
		_node = node;
		_phase = phase;
		_scope = scope;
	}
}
