using Codabix;
using Codabix.DatabasePlugin.Db;
using Lorvirix;

/// <summary>A connection: its queries and events, run one after another on a worker thread of its own.</summary>
internal sealed partial class TableSync
{
	private List<NodeBase>? _allQueries;
	private List<Action>? _completions;

	public string GetId() => _tracePrefix;

	public void AttachQueries(List<NodeBase> queries) => _customChecks = queries;

	public void AttachEvents(List<SyncSession> events) => _syncJobs = events;

	public void Start()
	{
		_assemblyQueue = new List<Action>();
		_assemblyQueueSignal = new SemaphoreSlim(0);
		_assemblyWorkerThread = new Thread(RunQueue) { IsBackground = true, Name = "Database connection " + _tracePrefix };
		_assemblyWorkerThread.Start();

		_allQueries = (_customChecks ?? new()).Concat((_syncJobs ?? new()).SelectMany(session => session.GetQueries())).Distinct().ToList();
		_completions = new List<Action>();
		using (var nodeLock = Plugin.Instance.EnterNodeLock(CodabixNodeLockMode.WriteLock))
		{
			foreach (var query in _allQueries)
			{
				query.Synchronize(nodeLock, out var completion);
				if (completion != null)
					_completions.Add(completion);
				query.Changed += OnQueryChanged;
			}
			foreach (var session in _syncJobs ?? new())
				session.Start(nodeLock);
		}
		Plugin.Instance.WriteTrace("Connection " + _tracePrefix + " started.", CodabixRuntimeLogCategory.Information);
	}

	public void Stop()
	{
		foreach (var query in _allQueries ?? new())
			query.Changed -= OnQueryChanged;
		foreach (var completion in _completions ?? new())
			completion();
		using (var nodeLock = Plugin.Instance.EnterNodeLock(CodabixNodeLockMode.WriteLock))
		{
			foreach (var session in _syncJobs ?? new())
				session.Stop(nodeLock);
		}

		lock (_syncRoot)
			_assemblyQueue = null;
		_assemblyQueueSignal?.Release();
		// a run may wait for the node lock its stopper holds: the worker is not waited for longer
		_assemblyWorkerThread?.Join(TimeSpan.FromSeconds(5));
		_assemblyWorkerThread = null;
	}

	internal void Enqueue(Action action)
	{
		lock (_syncRoot)
		{
			if (_assemblyQueue == null)
				return;
			_assemblyQueue.Add(action);
		}
		_assemblyQueueSignal!.Release();
	}

	private void OnQueryChanged(NodeBase query, NodeEventArgs e)
	{
		foreach (var session in _syncJobs ?? new())
		{
			if (session.GetQueries().Contains(query))
				Enqueue(() => session.Run(new QueryContext(query, e.GetPhase(), session), null));
		}
	}

	private void RunQueue()
	{
		var signal = _assemblyQueueSignal!;
		while (true)
		{
			signal.Wait();
			Action action;
			lock (_syncRoot)
			{
				if (_assemblyQueue == null)
					return;
				if (_assemblyQueue.Count == 0)
					continue;
				action = _assemblyQueue[0];
				_assemblyQueue.RemoveAt(0);
			}
			try
			{
				action();
			}
			catch (Exception ex) when (ex.CanCatch())
			{
				Plugin.Instance?.WriteTrace(_tracePrefix + ": " + ex.Message, CodabixRuntimeLogCategory.Error);
			}
		}
	}
}
