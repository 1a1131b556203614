using Codabix;
using Lorvirix;

internal sealed partial class TableSync
{
	private readonly object _syncRoot = new();
	private bool _meterPausedByClockAdjustment = false;
	private readonly string _tracePrefix;
	private List<NodeBase>? _customChecks;
	private List<SyncSession>? _syncJobs;
	private Thread? _assemblyWorkerThread;
	private List<Action>? _assemblyQueue;
	private SemaphoreSlim? _assemblyQueueSignal;

	public TableSync(string tracePrefix)
	{
		Guard.DenyNull(tracePrefix, StringTable.Get(-1632504962), false);
		_tracePrefix = tracePrefix;
	}
}
