internal sealed partial class SyncSession(TableSync connection, string nodePath, int? interval, int? timeout)
{
	/// <summary>
	/// The owner, node path, interval and timeout come from the primary constructor.
	/// </summary>
	private readonly TableSync _connection = connection;
	private readonly string _nodePath = nodePath;
	private readonly int? _interval = interval;
	private readonly int? _timeout = timeout;
	/// <summary>
	/// _currentResult is null until it is assigned.
	/// </summary>
	private ArgumentList? _currentResult;
	/// <summary>
	/// Elapsed time counts from the moment the session is constructed.
	/// </summary>
	private readonly System.Diagnostics.Stopwatch _stopwatch = System.Diagnostics.Stopwatch.StartNew();
	/// <summary>
	/// These lists start empty and are readonly, so only their contents change.
	/// </summary>
	private readonly List<ColumnDefinition> _commands = new();
	private readonly List<NodeBase> _queries = new();
	private readonly List<Operation> _operations = new();
	private readonly List<NodeLinkBase> _aborts = new();
	private readonly List<ArgumentList> _results = new();
}
