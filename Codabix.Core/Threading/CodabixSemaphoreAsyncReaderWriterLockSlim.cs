/*
 * Implements the reader-writer lock contract with one SemaphoreSlim of count one, so readers and
 * writers alike exclude each other and only one holder runs at a time. Enter methods wait on the
 * semaphore, the Try variants report whether the permit arrived in time, and both exits release
 * it.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Codabix.Threading;

public class CodabixSemaphoreAsyncReaderWriterLockSlim : ICodabixAsyncReaderWriterLock, IDisposable
{
	/// <summary>
	/// Starts with one free permit and a maximum of one, so each exit must pair with exactly one
	/// successful enter.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)] private readonly SemaphoreSlim? semaphore;

	public CodabixSemaphoreAsyncReaderWriterLockSlim()
		=> semaphore = new(1, 1);

	public void Dispose()
	{
		// dispose
		Dispose(true);
		GC.SuppressFinalize(this);
	}
	void ICodabixAsyncReaderWriterLock.EnterReadLock(CancellationToken cancellationToken)
		=> semaphore!.Wait(cancellationToken);
	Task ICodabixAsyncReaderWriterLock.EnterReadLockAsync(CancellationToken cancellationToken)
		=> semaphore!.WaitAsync(cancellationToken);
	void ICodabixAsyncReaderWriterLock.EnterWriteLock(CancellationToken cancellationToken)
		=> semaphore!.Wait(cancellationToken);
	Task ICodabixAsyncReaderWriterLock.EnterWriteLockAsync(CancellationToken cancellationToken)
		=> semaphore!.WaitAsync(cancellationToken);
	/// <summary>
	/// Returns false when the timeout elapses first; -1 waits without limit.
	/// </summary>
	Boolean ICodabixAsyncReaderWriterLock.TryEnterReadLock(Int32 millisecondsTimeout, CancellationToken cancellationToken)
		=> semaphore!.Wait(millisecondsTimeout, cancellationToken);
	Task<Boolean> ICodabixAsyncReaderWriterLock.TryEnterReadLockAsync(Int32 millisecondsTimeout, CancellationToken cancellationToken)
		=> semaphore!.WaitAsync(millisecondsTimeout, cancellationToken);
	Boolean ICodabixAsyncReaderWriterLock.TryEnterWriteLock(Int32 millisecondsTimeout, CancellationToken cancellationToken)
		=> semaphore!.Wait(millisecondsTimeout, cancellationToken);
	Task<Boolean> ICodabixAsyncReaderWriterLock.TryEnterWriteLockAsync(Int32 millisecondsTimeout, CancellationToken cancellationToken)
		=> semaphore!.WaitAsync(millisecondsTimeout, cancellationToken);
	/// <summary>
	/// Nothing to do: read and write holds are the same permit, later released by ExitReadLock.
	/// </summary>
	void ICodabixAsyncReaderWriterLock.DowngradeWriteLockToReadLock() { }
	void ICodabixAsyncReaderWriterLock.ExitReadLock()
		=> semaphore!.Release();
	void ICodabixAsyncReaderWriterLock.ExitWriteLock()
		=> semaphore!.Release();
	protected void Dispose(Boolean disposing)
	{
		// full disposal
		if (!disposing)
			return;

		// dispose values
		semaphore!.Dispose();
	}
}
