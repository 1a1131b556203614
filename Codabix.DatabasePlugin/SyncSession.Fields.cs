internal sealed partial class SyncSession(TableSync client, string jobId, int? chunkSize, int? tablesPerSingleScan)
{
	private readonly TableSync _client = client;
	private readonly string _jobId = jobId;
	private readonly int? _chunkSize = chunkSize;
	private readonly int? _tablesPerSingleScan = tablesPerSingleScan;
	private ArgumentList? _currentOperation;
	private readonly System.Diagnostics.Stopwatch _stopwatch = System.Diagnostics.Stopwatch.StartNew();
	private readonly List<ColumnDefinition> _syncRules = new();
	private readonly List<NodeBase> _customChecks = new();
	private readonly List<Operation> _refRules = new();
	private readonly List<NodeLinkBase> _maintenanceRules = new();
	private readonly List<ArgumentList> _operations = new();
}
