/*
 * A node that waits on the stop signal for _interval milliseconds at a time. Each timeout without
 * a signal takes the plugin write lock and raises Changed with the Interval phase.
 */
using Codabix;
using Codabix.DatabasePlugin.Db;

internal sealed partial class LockAcquirer : NodeBase
{
	readonly int _interval;
	private Task _task;
	private SemaphoreSlim _stopSignal;

	public LockAcquirer(string tracePrefix, int interval)
		: base(tracePrefix)
	{
		_interval = interval;
	}

	private async Task RunAsync()
	{
		while (!await _stopSignal.WaitAsync(_interval))
		{
			using (await Plugin.Instance.EnterNodeLockAsync(CodabixNodeLockMode.WriteLock))
			{
				RaiseChanged(new NodeEventArgs(Phase.Interval));
			}
		}
	}
}
