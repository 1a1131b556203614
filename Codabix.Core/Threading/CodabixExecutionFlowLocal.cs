using System.Diagnostics;
using System.Threading;

namespace Codabix.Threading;

public class CodabixExecutionFlowLocal<T>
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly AsyncLocal<T[]> asyncStorage;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly ThreadLocal<T>  threadStorage;

	public CodabixExecutionFlowLocal()
	{
		// create field storages
		asyncStorage  = new();
		threadStorage = new();

		// attempt to write all values to memory for async members
		Thread.MemoryBarrier();

		// register for call context changes
		CodabixTaskFactory.AddCallContextChangedDelegate(new(CallContextChangedCallback));
	}

	public T? CurrentValue
	{
		// The one-element array lets a write through CurrentValue reach every flow sharing that
		// array, since AsyncLocal copies only the reference.
		get => asyncStorage.Value is null ? threadStorage.Value : asyncStorage.Value[0];
		set
		{
			if (asyncStorage.Value is not null)
				asyncStorage.Value[0] = value!;
			else
				threadStorage.Value = value!;
		}
	}

	public bool SupportsAsyncLocalValue => asyncStorage.Value is not null;

	private CodabixTaskFactory.CallContextChangeCompletedDelegate? CallContextChangedCallback(bool current, bool end)
	{
		// extract current value
		T[]? v = asyncStorage.Value;

		// reset storage target based on current state
		if (current)
			asyncStorage.Value = new T[1];
		else
			asyncStorage.Value = null!;

		// return null if there is no value to migrate
		if (!end || v is null)
			return null;

		// move value
		threadStorage.Value = v[0];

		// return value
		return Callback;

		// Restores the async slot: the thread value, possibly changed meanwhile, goes back into
		// the array and the thread slot is cleared.
		void Callback()
		{
			v[0] = threadStorage.Value!;
			threadStorage.Value = default!;
			asyncStorage.Value = v;
		}
	}
}
