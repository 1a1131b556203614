using Codabix;
using Codabix.DatabasePlugin.Db;
using Lorvirix;

/// <summary>A connection: its queries and events, run one after another on a worker thread of its own.</summary>
internal sealed partial class TableSync
{
	private List<NodeBase>? _allQueries;
	private List<Action>? _completions;

	public string GetId() => _id;

	public void AttachQueries(List<NodeBase> queries) => _queries = queries;

	public void AttachEvents(List<SyncSession> events) => _events = events;

	public void Start()
	{
		_queue = new List<Action>();
		_queueSignal = new SemaphoreSlim(0);
		_workerThread = new Thread(RunQueue) { IsBackground = true, Name = "Database connection " + _id };
		_workerThread.Start();

		_allQueries = (_queries ?? new()).Concat((_events ?? new()).SelectMany(session => session.GetQueries())).Distinct().ToList();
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
			foreach (var session in _events ?? new())
				session.Start(nodeLock);
		}
		Plugin.Instance.WriteTrace("Connection " + _id + " started.", CodabixRuntimeLogCategory.Information);
	}

	public void Stop()
	{
		foreach (var query in _allQueries ?? new())
			query.Changed -= OnQueryChanged;
		foreach (var completion in _completions ?? new())
			completion();
		using (var nodeLock = Plugin.Instance.EnterNodeLock(CodabixNodeLockMode.WriteLock))
		{
			foreach (var session in _events ?? new())
				session.Stop(nodeLock);
		}

		lock (_syncRoot)
			_queue = null;
		_queueSignal?.Release();
		// a run may wait for the node lock its stopper holds: the worker is not waited for longer
		_workerThread?.Join(TimeSpan.FromSeconds(5));
		_workerThread = null;
	}

	internal void Enqueue(Action action)
	{
		lock (_syncRoot)
		{
			if (_queue == null)
				return;
			_queue.Add(action);
		}
		_queueSignal!.Release();
	}

	private void OnQueryChanged(NodeBase query, NodeEventArgs e)
	{
		foreach (var session in _events ?? new())
		{
			if (session.GetQueries().Contains(query))
				Enqueue(() => session.Run(new QueryContext(query, e.GetPhase(), session), null));
		}
	}

	private void RunQueue()
	{
		var signal = _queueSignal!;
		while (true)
		{
			signal.Wait();
			Action action;
			lock (_syncRoot)
			{
				if (_queue == null)
					return;
				if (_queue.Count == 0)
					continue;
				action = _queue[0];
				_queue.RemoveAt(0);
			}
			try
			{
				action();
			}
			catch (Exception ex) when (ex.CanCatch())
			{
				Plugin.Instance?.WriteTrace(_id + ": " + ex.Message, CodabixRuntimeLogCategory.Error);
			}
		}
	}
}
