/*
 * Event arguments that carry only the Phase in which a node change was raised.
 */
using Codabix;

internal sealed partial class NodeEventArgs : EventArgs
{
	[global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
	private readonly Phase _value;

	public NodeEventArgs(Phase value)
	{
		_value = value;
	}
}
