/*
 * Holds the state of one synchronization: an id that must not be null, a lock object, a worker
 * thread, an action queue with its signal, and node and session lists. The nullable fields stay
 * null until assigned.
 */
using Codabix;
using Lorvirix;

internal sealed partial class TableSync
{
	private readonly object _syncRoot = new();
	private bool _meterPausedByClockAdjustment = false;
	private readonly string _id;
	private List<NodeBase>? _queries;
	private List<SyncSession>? _events;
	private Thread? _workerThread;
	private List<Action>? _queue;
	private SemaphoreSlim? _queueSignal;

	public TableSync(string id)
	{
		Guard.DenyNull(id, StringTable.Get(-1632504962), false);
		_id = id;
	}
}
