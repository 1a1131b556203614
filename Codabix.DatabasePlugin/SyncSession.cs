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

	public List<ColumnDefinition> GetCommands() => _syncRules;

	public List<NodeBase> GetQueries() => _customChecks;

	public List<Operation> GetOperations() => _refRules;

	public List<NodeLinkBase> GetNodeLinks() => _maintenanceRules;

	public void Start(ICodabixNodeLock nodeLock)
	{
		if (string.IsNullOrEmpty(_jobId))
			return;
		_node = nodeLock.FindNode((CodabixNodeQueryIdentifier)_jobId, CodabixFindNodeOptions.WithoutCreation);
		if (_node == null)
		{
			Plugin.Instance.WriteTrace("Node not found: " + _jobId + ". Make sure the node of the event exists", CodabixRuntimeLogCategory.Warning);
			return;
		}
		_valueChanged = (node, e) =>
		{
			if (e.IsValueChanged)
				_client.Enqueue(() => Run(new QueryContext(null, Phase.ValueChanged, this), e.NewValue));
		};
		_node.ValueChanged += _valueChanged;
		_subscription = nodeLock.SubscribeNodes(new[] { _node }, _chunkSize);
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
				foreach (var option in _refRules.OfType<NodePathOperation>())
				{
					if (!(bool)option.Evaluate(context, nodeLock, value))
						return;
				}

				var operations = _refRules.OfType<ExpressionOperation>().ToList();
				if (operations.Count == 0)
					commands.AddRange(_syncRules);
				foreach (var operation in operations)
				{
					var result = operation.Evaluate(context, nodeLock, value);
					if (result is string commandId)
						commands.Add(_syncRules.FirstOrDefault(command => command.GetId() == commandId) ?? throw new InvalidOperationException(Consts.DB_PLUGIN_EXTENSION_SETTINGS_OPTIONS_EVENT_ENTRY_UNKNOWN_REFERENCE + commandId));
					else if (result == TableKind.Standard)
						throw new OperationCanceledException("Aborted by an operation of event " + _jobId + ".");
					else if (result == TableKind.Extended)
						break;
				}
			}

			_operations.Clear();
			foreach (var command in commands)
			{
				_currentOperation = command.Execute(value?.Value);
				_operations.Add(_currentOperation);
				if (_tablesPerSingleScan is int timeout && DateTime.UtcNow - context.GetStartTime() > TimeSpan.FromMilliseconds(timeout))
					throw new TimeoutException("Event " + _jobId + " took longer than " + timeout + " ms.");
			}

			using (var nodeLock = plugin.EnterNodeLock(CodabixNodeLockMode.WriteLock))
			{
				for (int i = 0; i < _operations.Count; i++)
				{
					foreach (var (field, fieldValue) in _operations[i].GetPairs())
					{
						foreach (var query in _customChecks)
							query.Accept(field, fieldValue, commands[i].GetId());
					}
				}
				foreach (var query in _customChecks)
					query.Synchronize(nodeLock);
			}
			return;
		}
		catch (Exception ex) when (ex.CanCatch())
		{
			plugin.WriteTrace(_client.GetId() + ": " + ex.Message, ex is OperationCanceledException ? CodabixRuntimeLogCategory.Information : CodabixRuntimeLogCategory.Error);
		}

		using (var nodeLock = plugin.EnterNodeLock(CodabixNodeLockMode.WriteLock))
		{
			foreach (var link in _maintenanceRules)
			{
				try
				{
					link.Apply(nodeLock);
				}
				catch (Exception ex) when (ex.CanCatch())
				{
					plugin.WriteTrace(_client.GetId() + ": " + ex.Message, CodabixRuntimeLogCategory.Error);
				}
			}
		}
	}
}
