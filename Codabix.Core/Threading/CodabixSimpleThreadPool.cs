using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Lorvirix;

namespace Codabix.Threading;

public class CodabixSimpleThreadPool : IDisposable
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private static readonly CodabixSimpleThreadPool defaultPool;

	static CodabixSimpleThreadPool()
	{
		// create pool
		defaultPool = new(40, 500);

		// start thread
		defaultPool.Start();
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Object                   syncRoot     = new();
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Int32                    minThreads;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Int32                    maxThreads;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private          Boolean                  started;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private          Boolean                  stopped;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private          Thread?                  mainThread;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private          SemaphoreSlim?           stopSignal;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private          ConcurrentQueue<Action>? queue;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private          SemaphoreSlim?           workSignal;

	public CodabixSimpleThreadPool(Int32 minThreads = 20, Int32 maxThreads = 200)
	{
		// test values
		if (minThreads < 0 || maxThreads < 0 || minThreads > maxThreads)
			throw new ArgumentOutOfRangeException();

		// copy values
		this.minThreads = minThreads;
		this.maxThreads = maxThreads;
	}

	public static void QueueUserWorkItem(Action item)
		=> defaultPool.QueueWorkItem(item);

	public static Task<T> RunUserWorkItemAsync<T>(Func<T> item)
		=> defaultPool.RunWorkItemAsync(item);

	public static Task RunUserWorkItemAsync(Action item)
	{
		// run as function without result
		return RunUserWorkItemAsync<Object?>(Invoke);

		Object? Invoke()
		{
			item();
			return null;
		}
	}

	private void Main()
	{
		// Start Structure
		List<Thread>?    list;
		Int32            idleTime;

		// create new list
		list  = new();

		// spawn all initial threads
		for (Int32 i = 0; i < minThreads; i++)
			Spawn();

		// watch the queue until stopped
		idleTime = 0;
		while (true)
		{
			// wait for stop signal, checking the queue periodically while more threads may be spawned
			if (stopSignal!.Wait(list.Count < maxThreads ? 150 : -1))
				break;

			// continue waiting if nothing to do
			if (queue!.Count == 0)
				idleTime = 0;

			// wait a little till we spawn a new thread
			else if (++idleTime >= 2)
			{
				// reset wait count
				idleTime = 0;

				// spawn new thread
				Spawn();
			}
		}

		// release all threads
		if (list.Count > 0)
			workSignal!.Release(list.Count);

		// wait for all threads to finish
		foreach (Thread thread in list)
			thread.Join();

		return;

		void Spawn()
		{
			// Runtime Values
			Thread thread;

			// create new thread
			thread = new(OnIteration);
			thread.IsBackground = true;

			// append to list
			list.Add(thread);

			// start execution
			thread.Start();
		}
	}

	public void Dispose()
	{
		// dispose
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	public void Start()
	{
		// lock access
		lock (syncRoot)
		{
			// return if already started
			if (started)
				return;

			// mark as started
			started = true;

			// initialize queue
			queue = new();

			// initialize synchronization
			workSignal = new(0);
			stopSignal = new(0);

			// start main thread outside any local values
			using (ExecutionContext.SuppressFlow())
			{
				mainThread = new(Main);
				mainThread.IsBackground = true;
				mainThread.Start();
			}
		}
	}

	public void Stop()
	{
		// request stop
		Boolean stop = false;
		lock (syncRoot)
		{
			// test if running
			if (started && !stopped)
			{
				// mark as stop
				stop = true;

				// release synchronization signal
				if (started)
					stopSignal!.Release();
			}

			// mark as stopped
			stopped = true;
		}

		// stop if not already
		if (!stop)
			return;

		// wait for join
		mainThread!.Join();

		// release parallel synchronizations
		stopSignal!.Dispose();
		workSignal!.Dispose();
	}

	public void QueueWorkItem(Action item)
	{
		// test value
		Guard.DenyNull(item);

		// schedule work item
		lock (syncRoot)
		{
			// test if operational
			if (!started || stopped)
				throw new InvalidOperationException();

			// enqueue
			queue!.Enqueue(item);

			// release signal
			workSignal!.Release();
		}
	}

	public Task<T> RunWorkItemAsync<T>(Func<T> item)
	{
		// Runtime Values
		TaskCompletionSource<T>? completion;

		// test value
		Guard.DenyNull(item);

		// create task completion source
		completion = new();

		// queue execution
		QueueWorkItem(Invoke);

		// return task
		return completion.Task;

		void Invoke()
		{
			try
			{
				completion.SetResult(item());
			}
			catch (Exception ex)
			{
				completion.SetException(ex);
			}
		}
	}

	protected void Dispose(Boolean disposing)
	{
		// dispose if requested
		if (disposing)
			Stop();
	}

	private void OnIteration()
	{
		// execute until stopped
		while (true)
		{
			// take signal
			workSignal!.Wait();

			// fetch task, leave if none is left
			if (!queue!.TryDequeue(out Action? item))
				return;

			// perform work
			item();
		}
	}
}
