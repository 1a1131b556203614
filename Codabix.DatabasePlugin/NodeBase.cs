using System.Globalization;
using Codabix;

internal abstract partial class NodeBase
{
	public event Codabix.EventHandler<NodeBase, NodeEventArgs> Changed
	{
		add => _changed += value;
		remove => _changed -= value;
	}

	public string GetId() => _tracePrefix;

	protected void RaiseChanged(NodeEventArgs e) => _changed?.Invoke(this, e);

	/// <summary>Takes a field of a command's result (a column, or the command's query id) for the next Synchronize.</summary>
	public virtual void Accept(string field, object? value, string commandId)
	{
	}

	/// <summary>Writes a value to a node as the node's type.</summary>
	internal static void WriteNode(ICodabixNodeLock nodeLock, ICodabixNode node, object? value)
	{
		if (value is DBNull)
			value = null;
		var type = CodabixType.GetUnderlyingType(node.ValueType?.TypeCode ?? CodabixTypeCode.String, false);
		if (value != null && !type.IsInstanceOfType(value))
			value = type == typeof(string) ? Convert.ToString(value, CultureInfo.InvariantCulture) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
		var status = nodeLock.WriteNodeValues(new CodabixWriteNodeValueTuple(node, new CodabixNodeValue(value))).Single();
		if (status is { } s && s.IsBad())
			throw new InvalidOperationException("Writing " + node.Name + " failed: " + s);
	}
}

internal abstract partial class NodeRecord
{
	private (object? Value, bool Set) _pending;

	protected ICodabixNode GetNode() => _node;

	public override void Accept(string field, object? value, string commandId)
	{
		if (field == GetId())
			SetPending(value);
	}

	protected void SetPending(object? value) => _pending = (value, true);

	protected bool TakePending(out object? value)
	{
		(value, var set) = _pending;
		_pending = default;
		return set;
	}

	public override void Synchronize(ICodabixNodeLock nodeLock)
	{
		if (TakePending(out var value) && _node != null)
			WriteNode(nodeLock, _node, value);
	}

	public override void Synchronize(ICodabixNodeLock nodeLock, out Action completion)
	{
		completion = null;
	}
}

internal sealed partial class SettingsNode
{
	// the loader passes: section (the command the setting comes from, any when empty), default, key (the result field)
	public override void Accept(string field, object? value, string commandId)
	{
		if (!_read && field == _key && (_section == null || _section == commandId))
			SetPending(value);
	}

	/// <summary>Writes the setting once: the first result's value, or the default when the first run did not give it.</summary>
	public override void Synchronize(ICodabixNodeLock nodeLock)
	{
		if (_read)
			return;
		_read = true;
		var node = GetNode();
		if (node != null)
			WriteNode(nodeLock, node, TakePending(out var value) && value is not null and not DBNull ? value : _default);
	}
}

internal sealed partial class LockAcquirer
{
	public override void Synchronize(ICodabixNodeLock nodeLock)
	{
	}

	/// <summary>Starts raising Changed every interval; the completion stops it.</summary>
	public override void Synchronize(ICodabixNodeLock nodeLock, out Action completion)
	{
		var stopSignal = _stopSignal = new SemaphoreSlim(0);
		_task = Task.Run(RunAsync);
		completion = () => stopSignal.Release();
	}
}

internal sealed partial class NodeEventArgs
{
	public Phase GetPhase() => _value;
}

internal sealed partial class QueryContext
{
	public NodeBase GetNode() => _node;

	public Phase GetPhase() => _phase;

	public SyncSession GetScope() => _scope;

	public DateTime GetStartTime() => _startTime;
}

internal sealed partial class ArgumentList
{
	public IReadOnlyList<(string field, object value)> GetPairs() => _columnValuePairs;
}

internal sealed partial class NodeValueWriter
{
	// the loader passes the abort's value as the second argument
	public override void Apply(ICodabixNodeLock nodeLock)
	{
		if (_node != null)
			NodeBase.WriteNode(nodeLock, _node, _value);
	}
}
