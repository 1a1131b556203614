using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using Lorvirix;

namespace Codabix.Threading;

public class CodabixScheduler : IDisposable
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Object                       syncRoot;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly Thread                       thread;
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly BlockingCollection<WorkItem> queue;
	// ReSharper disable once InconsistentNaming
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool HasStarted;
	/// <summary>
	/// Both flags stay set once true, so a stopped scheduler cannot be started again.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool HasStopped;
	// ReSharper restore InconsistentNaming
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private bool                              disposed;

	public CodabixScheduler()
	{
		// create values
		syncRoot = new();

		// initialize action queue
		queue = new();

		// create callback thread
		thread = CodabixTaskFactory.CreateThread(Main);
	}

	public void Dispose()
	{
		// dispose
		Dispose(true);
		GC.SuppressFinalize(this);
	}

	public void Schedule(Action action)
	{
		// test values
		Guard.DenyNull(action);
		if (disposed)
			throw new ObjectDisposedException("The scheduler is disposed and can no more be used.");

		// add to queue
		queue.Add(new WorkItem { Action = action });
	}

	public void Start()
	{
		// validate check
		if (disposed)
			throw new ObjectDisposedException("The scheduler is disposed and can no more be used.");

		// lock synchronization
		lock (syncRoot)
		{
			// fail if already started
			if (HasStarted)
				throw new InvalidOperationException();

			// start execution thread
			thread.Start();

			// mark as started
			HasStarted = true;
		}
	}

	/// <summary>
	/// The end item is queued behind everything scheduled so far, so Join returns only after those
	/// actions have run. Must not be called from an action on this scheduler, as the worker would
	/// wait on its own Join.
	/// </summary>
	public void Stop()
	{
		// validate check
		if (disposed)
			throw new ObjectDisposedException("The scheduler is disposed and can no more be used.");

		// lock synchronization
		lock (syncRoot)
		{
			// fail if not started or already stopped
			if (!HasStarted || HasStopped)
				throw new InvalidOperationException();

			// schedule end item
			queue.Add(new WorkItem { IsEnd = true });

			// join background thread
			thread.Join();

			// mark as stopped
			HasStopped = true;
		}
	}

	/// <summary>
	/// A running scheduler is stopped before the queue is disposed, so the worker finishes before
	/// its queue goes away.
	/// </summary>
	protected virtual void Dispose(Boolean disposing)
	{
		// fail if disposed
		if (disposed)
			return;

		// perform full disposal
		if (disposing)
		{
			// stop if running
			if (HasStarted && !HasStopped)
				Stop();

			// dispose resources
			queue.Dispose();
		}

		// mark as disposed
		disposed = true;
	}

	private struct WorkItem
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private Boolean isEnd;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)] private Action? action;

		public Boolean IsEnd
		{
			get => isEnd;
			set => isEnd = value;
		}

		public Action Action
		{
			get => action!;
			set => action = value;
		}
	}

	/// <summary>
	/// Items queued after the end item, including those scheduled after Stop, are never run.
	/// </summary>
	private void Main(BlockingCollection<WorkItem> items)
	{
		// process all work items
		while (true)
		{
			// retrieve item
			WorkItem it = items.Take();

			// stop once end is reached
			if (it.IsEnd)
				break;

			// perform work
			it.Action();
		}
	}

	private void Main()
		=> Main(queue);
}
