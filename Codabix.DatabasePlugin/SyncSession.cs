using Codabix;
using Codabix.DatabasePlugin.Db;
using Lorvirix;

/// <summary>
/// An event: runs when the value of its node (the event's id, subscribed at its interval) changes or one of its queries
/// raises Changed (an interval query). When all its options hold it runs its commands (or, with operations, the commands
/// of the operations whose "when" is the event's value) and gives their results to its queries; when a command fails,
/// the run takes longer than the event's timeout or an abort operation applies, it writes the aborts' values.
/// </summary>
internal sealed partial class SyncSession
{
	private ICodabixNode? _node;
	private ICodabixNodeSubscription? _subscription;
	private Codabix.EventHandler<ICodabixNode, CodabixNodeValueChangedEventArgs>? _valueChanged;

	public List<ColumnDefinition> GetCommands() => _commands;

	public List<NodeBase> GetQueries() => _queries;

	public List<Operation> GetOperations() => _operations;

	public List<NodeLinkBase> GetNodeLinks() => _aborts;

	public void Start(ICodabixNodeLock nodeLock)
	{
		if (string.IsNullOrEmpty(_nodePath))
			return;
		_node = nodeLock.FindNode((CodabixNodeQueryIdentifier)_nodePath, CodabixFindNodeOptions.WithoutCreation);
		if (_node == null)
		{
			Plugin.Instance.WriteTrace("Node not found: " + _nodePath + ". Make sure the node of the event exists", CodabixRuntimeLogCategory.Warning);
			return;
		}
		_valueChanged = (node, e) =>
		{
			if (e.IsValueChanged)
				_connection.Enqueue(() => Run(new QueryContext(null, Phase.ValueChanged, this), e.NewValue));
		};
		_node.ValueChanged += _valueChanged;
		_subscription = nodeLock.SubscribeNodes(new[] { _node }, _interval);
	}

	public void Stop(ICodabixNodeLock nodeLock)
	{
		if (_node != null && _valueChanged != null)
			_node.ValueChanged -= _valueChanged;
		if (_subscription != null)
			nodeLock.UnsubscribeNodes(_subscription);
		(_node, _valueChanged, _subscription) = (null, null, null);
	}

	/// <summary>One run of the event, on its connection's worker thread.</summary>
	public void Run(QueryContext context, CodabixNodeValue? value)
	{
		var plugin = Plugin.Instance;
		if (plugin == null)
			return;
		try
		{
			var commands = new List<ColumnDefinition>();
			using (var nodeLock = plugin.EnterNodeLock(CodabixNodeLockMode.Read))
			{
				if (value == null && _node != null)
					value = nodeLock.ReadNodeValues(new[] { _node }, null).Single();
				foreach (var option in _operations.OfType<NodePathOperation>())
				{
					if (!(bool)option.Evaluate(context, nodeLock, value))
						return;
				}

				var operations = _operations.OfType<ExpressionOperation>().ToList();
				if (operations.Count == 0)
					commands.AddRange(_commands);
				foreach (var operation in operations)
				{
					var result = operation.Evaluate(context, nodeLock, value);
					if (result is string commandId)
						commands.Add(_commands.FirstOrDefault(command => command.GetId() == commandId) ?? throw new InvalidOperationException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_UNKNOWN_REFERENCE + commandId));
					else if (result == TableKind.Abort)
						throw new OperationCanceledException("Aborted by an operation of event " + _nodePath + ".");
					else if (result == TableKind.Break)
						break;
				}
			}

			_results.Clear();
			foreach (var command in commands)
			{
				_currentResult = command.Execute(value?.Value);
				_results.Add(_currentResult);
				if (_timeout is int timeout && DateTime.UtcNow - context.GetStartTime() > TimeSpan.FromMilliseconds(timeout))
					throw new TimeoutException("Event " + _nodePath + " took longer than " + timeout + " ms.");
			}

			using (var nodeLock = plugin.EnterNodeLock(CodabixNodeLockMode.WriteLock))
			{
				for (int i = 0; i < _results.Count; i++)
				{
					foreach (var (field, fieldValue) in _results[i].GetPairs())
					{
						foreach (var query in _queries)
							query.Accept(field, fieldValue, commands[i].GetId());
					}
				}
				foreach (var query in _queries)
					query.Synchronize(nodeLock);
			}
			return;
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			plugin.WriteTrace(_connection.GetId() + ": " + ex.Message, ex is OperationCanceledException ? CodabixRuntimeLogCategory.Information : CodabixRuntimeLogCategory.Error);
		}

		using (var nodeLock = plugin.EnterNodeLock(CodabixNodeLockMode.WriteLock))
		{
			foreach (var link in _aborts)
			{
				try
				{
					link.Apply(nodeLock);
				}
				catch (Exception ex) when (ex.CanCatch())
				{
					plugin.WriteTrace(_connection.GetId() + ": " + ex.Message, CodabixRuntimeLogCategory.Error);
				}
			}
		}
	}
}
