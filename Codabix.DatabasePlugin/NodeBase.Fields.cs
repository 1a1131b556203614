/*
 * Base for synchronized nodes. It keeps a trace prefix and change handler, and requires
 * Synchronize under a node lock, optionally returning a completion action.
 */
using Codabix;

internal abstract partial class NodeBase
{
	private Codabix.EventHandler<NodeBase, NodeEventArgs> _changed;
	readonly string _tracePrefix;

	protected NodeBase(string tracePrefix)
	{
		_tracePrefix = tracePrefix;
	}

	public abstract void Synchronize(ICodabixNodeLock nodeLock);

	public abstract void Synchronize(ICodabixNodeLock nodeLock, out Action completion);
}
