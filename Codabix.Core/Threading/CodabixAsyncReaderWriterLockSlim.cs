/*
 * Implements a reader/writer lock for both blocking and async callers, in which a writer that
 * holds or waits for the lock makes newly arriving readers queue behind it. Read owners are
 * counted in lockOwnerCount; a writer first takes writerLock, then publishes an AsyncWaiter in
 * highestWaitingWriter for late readers to register on, and, if readers already hold the lock,
 * waits on readerLock until the last exiting reader releases it. When a writer leaves and no other
 * writer is pending, the queued readers are counted as owners and woken together; otherwise they
 * stay queued for the next writer. The counters and the waiter are changed only under __SyncRoot,
 * and several private helpers expect their caller to already hold it.
 */
using System.Diagnostics.CodeAnalysis;
using Codabix.Threading.Utils;

namespace Codabix.Threading
{
    public class CodabixAsyncReaderWriterLockSlim : ICodabixAsyncReaderWriterLock
    {
        /// <summary>
        /// Guards lockOwnerCount, readerCount and highestWaitingWriter; ReleaseWriteLock,
        /// DequeueWaiterAndActivateProcess and ResetWriteWaiterInfoAndDequeueWaitersIfOwned assume
        /// the caller already holds it.
        /// </summary>
        private readonly object __SyncRoot = new object();

        /// <summary>
        /// Starts at 0 and is released only when the read owner count drops to zero while a writer
        /// is waiting for readers (ProcessAtExit true), so a writer blocks here until active
        /// readers have left.
        /// </summary>
        private readonly SemaphoreSlim readerLock = new SemaphoreSlim(initialCount: 0, maxCount: 1);
        /// <summary>
        /// Count 1 means no writer holds the write lock; taking it is the first step of every write
        /// entry.
        /// </summary>
        private readonly SemaphoreSlim writerLock = new SemaphoreSlim(initialCount: 1, maxCount: 1);


        private bool _disposed = false;

        /// <summary>
        /// Non-null from the moment a writer takes writerLock until no writer is pending any more;
        /// while set, TryTakeReadLock queues readers on it instead of granting the lock.
        /// </summary>
        private AsyncWaiter? highestWaitingWriter;

        /// <summary>
        /// Number of current read lock owners, including readers granted in bulk when a writer
        /// leaves and a writer that downgraded.
        /// </summary>
        private long lockOwnerCount;

        /// <summary>
        /// Counts write attempts between TryTakeWriteLock and ReturnWriteLock, that is writers
        /// still trying to obtain writerLock; ReleaseWriteLock uses it to decide whether queued
        /// readers are handed to the next writer instead of being woken.
        /// </summary>
        private long readerCount;

        /// <summary>
        /// Returns what is left of a finite timeout measured from startTime, so the second wait of
        /// a write entry does not restart the full timeout.
        /// </summary>
        private static int MillisecondsTimeoutRemaining(int millisecondsTimeout, long startTime)
        {
            if (millisecondsTimeout == Timeout.Infinite)
            {
                return Timeout.Infinite;
            }

            // Elapsed timestamp ticks are divided by TimeSpan.TicksPerMillisecond and floored at
            // 0; e.g. 500 ms with 1,200,000 ticks elapsed gives 500 - 120 = 380, and once the time
            // is used up the result is 0, which turns the wait into a single poll.
            return (int)Math.Max(0L, millisecondsTimeout - (CodabixTimeUtils.GetTimestampTicks(true) - startTime) / TimeSpan.TicksPerMillisecond);
        }

        /// <inheritdoc />
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <inheritdoc />
        public void EnterReadLock(CancellationToken cancellationToken = default)
        {
            TryEnterReadLock(Timeout.Infinite, cancellationToken);
        }

        /// <inheritdoc />
        public Task EnterReadLockAsync(CancellationToken cancellationToken = default)
        {
            return TryEnterReadLockAsync(Timeout.Infinite, cancellationToken);
        }

        /// <inheritdoc />
        /// <returns>True, if read lock was entered; otherwise false.</returns>
        /// <remarks>Acquire the lock for reading. If the there is a pending writer, this method will block until the next read lock activation slot is available.</remarks>
        public bool TryEnterReadLock(int millisecondsTimeout = 0, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            if (millisecondsTimeout < -1)
            {
                throw new ArgumentOutOfRangeException("exception_ReaderWriterLockSlim_msTimeout");
            }
            cancellationToken.ThrowIfCancellationRequested();

            // Exit early if the read lock can be taken immediately to avoid unnecessary overhead
            if (TryTakeReadLock(out AsyncWaiter? waiter))
            {
                return true;
            }

            // Wait for the activation of the read lock

            var taken = false;
            try
            {
                // Non-null here because TryTakeReadLock creates the semaphore whenever it returns
                // false.
                taken = waiter.WaiterSemaphore!.Wait(millisecondsTimeout, cancellationToken);
            }
            finally
            {
                // Runs also on timeout, cancellation or exception so the registration on the
                // waiter is always undone and any ownership granted after the wait gave up is
                // returned.
                ReturnReadLock(waiter, taken);
            }

            return taken;
        }

        /// <inheritdoc />
        /// <returns>True, if read lock was entered; otherwise false.</returns>
        /// <remarks>Acquire the lock for reading. If the there is a pending writer, this method will block until the next read lock activation slot is available.</remarks>
        public async Task<bool> TryEnterReadLockAsync(int millisecondsTimeout = 0, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            if (millisecondsTimeout < -1)
            {
                throw new ArgumentOutOfRangeException("exception_ReaderWriterLockSlim_msTimeout");
            }
            cancellationToken.ThrowIfCancellationRequested();


            // Exit early if the read lock can be taken immediately to avoid unnecessary overhead
            if (TryTakeReadLock(out AsyncWaiter? waiter))
            {
                return true;
            }

            // Wait for the activation of the read lock

            var taken = false;
            try
            {
                // Same steps as TryEnterReadLock, with an awaited wait.
                taken = await waiter.WaiterSemaphore!.WaitAsync(millisecondsTimeout, cancellationToken);
            }
            finally
            {
                ReturnReadLock(waiter, taken);
            }

            return taken;
        }

        /// <inheritdoc />
        public void EnterWriteLock(CancellationToken cancellationToken = default)
        {
            TryEnterWriteLock(Timeout.Infinite, cancellationToken);
        }

        /// <inheritdoc />
        public Task EnterWriteLockAsync(CancellationToken cancellationToken = default)
        {
            return TryEnterWriteLockAsync(Timeout.Infinite, cancellationToken);
        }

        /// <inheritdoc />
        public bool TryEnterWriteLock(int millisecondsTimeout = 0, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            if (millisecondsTimeout < -1)
            {
                throw new ArgumentOutOfRangeException("exception_ReaderWriterLockSlim_msTimeout");
            }
            cancellationToken.ThrowIfCancellationRequested();

            // The start is recorded before the first wait so the remaining time for the reader
            // wait can be derived from it; infinite timeouts need no start.
            long startTime = millisecondsTimeout == Timeout.Infinite ? 0 : CodabixTimeUtils.GetTimestampTicks(true);

            // Exit early if the write lock can be taken immediately to avoid unnecessary overhead

            if (!TryTakeWriteLock(out bool readersWereActive))
            {
                // Wait for the activation of the write lock

                bool taken = false;
                try
                {
                    // Blocks until the current writer releases writerLock; readerCount stays
                    // raised meanwhile, which tells that writer to keep queued readers waiting.
                    taken = writerLock.Wait(millisecondsTimeout, cancellationToken);
                }
                finally
                {
                    // Takes __SyncRoot itself, undoes the readerCount increment and, on success,
                    // arms the waiter and reports whether readers already own the lock.
                    ReturnWriteLock(taken, out readersWereActive, true);
                }

                if (!taken)
                {
                    return false;
                }
            }

            if (readersWereActive)
            {
                // Wait for active readers to exit

                var taken = false;
                try
                {
                    // Only the time left after waiting for writerLock is used here.
                    taken = readerLock.Wait(MillisecondsTimeoutRemaining(millisecondsTimeout, startTime), cancellationToken);
                }
                finally
                {
                    if (!taken)
                    {
                        // On failure the write lock is still held, so it must be given back;
                        // otherwise the next writer and the queued readers would stay blocked.
                        WaitForAndThenReleaseWriteLock();
                    }
                }

                if (!taken)
                {
                    return false;
                }
            }

            return true;
        }

        /// <inheritdoc />
        public async Task<bool> TryEnterWriteLockAsync(int millisecondsTimeout = 0, CancellationToken cancellationToken = default)
        {
            ThrowIfDisposed();
            if (millisecondsTimeout < -1)
            {
                throw new ArgumentOutOfRangeException("exception_ReaderWriterLockSlim_msTimeout");
            }
            cancellationToken.ThrowIfCancellationRequested();

            long startTime = millisecondsTimeout == Timeout.Infinite ? 0 : CodabixTimeUtils.GetTimestampTicks(true);

            // Exit early if the write lock can be taken immediately to avoid unnecessary overhead

            if (!TryTakeWriteLock(out bool readersWereActive))
            {
                // Wait for the activation of the write lock

                var taken = false;
                try
                {
                    taken = await writerLock.WaitAsync(millisecondsTimeout, cancellationToken);
                }
                finally
                {
                    ReturnWriteLock(taken, out readersWereActive, true);
                }

                if (!taken)
                {
                    return false;
                }
            }

            if (readersWereActive)
            {
                // Wait for active readers to exit

                var taken = false;

                try
                {
                    // Same remaining-time rule as the blocking version.
                    taken = await readerLock.WaitAsync(MillisecondsTimeoutRemaining(millisecondsTimeout, startTime), cancellationToken);
                }
                finally
                {
                    if (!taken)
                    {
                        WaitForAndThenReleaseWriteLock();
                    }
                }

                if (!taken)
                {
                    return false;
                }
            }

            return true;
        }

        /// <inheritdoc />
        public void DowngradeWriteLockToReadLock()
        {
            ExitWriteLockOrTransferToNextPending(true);
        }

        /// <inheritdoc />
        public void ExitReadLock()
        {
            ThrowIfDisposed();

            lock (__SyncRoot)
            {
                DequeueWaiterAndActivateProcess();
            }
        }

        /// <inheritdoc />
        public void ExitWriteLock()
        {
            ExitWriteLockOrTransferToNextPending(false);
        }

        /// <summary>
        /// Throws while a writer is active or pending or read locks are held; the semaphores are
        /// disposed only after these checks pass.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (__SyncRoot)
                {
                    if (highestWaitingWriter != null)
                    {
                        throw new InvalidOperationException("Cannot dispose CodabixAsyncReaderWriterLockSlim while there are write locks remaining");
                    }
                    else if (lockOwnerCount > 0)
                    {
                        throw new InvalidOperationException("Cannot dispose CodabixAsyncReaderWriterLockSlim while there are read locks remaining");
                    }
                }

                writerLock.Dispose();
                readerLock.Dispose();
            }

            _disposed = true;
            // Makes the _disposed write visible to other threads, which read it without taking
            // __SyncRoot in ThrowIfDisposed.
            Thread.MemoryBarrier(); // Ensure _disposed is used only after dispose is actually called
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(CodabixAsyncReaderWriterLockSlim));
            }
        }

        /// <summary>
        /// Grants the read lock at once when no writer is active or pending; otherwise registers
        /// the caller on the writer's waiter and returns it so the caller can wait on its
        /// semaphore.
        /// </summary>
        private bool TryTakeReadLock([NotNullWhen(false)] out AsyncWaiter? waiterEntry)
        {
            lock (__SyncRoot)
            {
                waiterEntry = highestWaitingWriter;
                if (waiterEntry == null)
                {
                    lockOwnerCount++;
                    return true;
                }

                // Created lazily, only once the first reader has to queue behind this writer.
                waiterEntry.WaiterSemaphore ??= new SemaphoreSlim(0);

                // Counted so ResetWriteWaiterInfoAndDequeueWaitersIfOwned knows how many readers
                // to grant and release, and so the last waiting reader can dispose the semaphore.
                waiterEntry.NumCurrentThreads++;

                return false;
            }
        }

        /// <summary>
        /// Undoes a reader's registration on the waiter after its wait ends, whatever the outcome.
        /// </summary>
        private void ReturnReadLock(AsyncWaiter waiterEntry, bool didGetLock)
        {

            lock (__SyncRoot)
            {
                waiterEntry.NumCurrentThreads--;

                // After the waiter was released, the reader whose wait ends last disposes its
                // semaphore.
                if (waiterEntry.IsReleased && waiterEntry.NumCurrentThreads == 0)
                {
                    waiterEntry.WaiterSemaphore!.Dispose();
                }

                if (didGetLock)
                {
                    return;
                }

                // The waiter was released although the wait gave up, so the read lock is owned and must be returned
                if (waiterEntry.IsReleased)
                {
                    // The earlier release added this reader to lockOwnerCount, so it is removed
                    // again here; this may also wake a writer waiting for readers.
                    DequeueWaiterAndActivateProcess();
                }
            }
        }

        /// <summary>
        /// Must run under __SyncRoot. With takeReadLock the leaving writer is counted as a reader
        /// before any queued readers are let in, which is how a downgrade keeps read access.
        /// </summary>
        private void ReleaseWriteLock(bool takeReadLock)
        {
            if (takeReadLock)
            {
                lockOwnerCount++;
            }

            // No writer is pending, so the queued readers are granted the lock and the waiter is
            // dropped.
            if (readerCount == 0)
            {
                ResetWriteWaiterInfoAndDequeueWaitersIfOwned();
            }
            else
            {
                // Another writer is pending: the waiter stays so new readers keep queuing, but
                // exiting readers must not signal readerLock until the next writer takes
                // writerLock and sets the flag again.
                highestWaitingWriter!.ProcessAtExit = false;
            }

            writerLock.Release();
        }

        /// <summary>
        /// Fast path: counts the attempt, then takes writerLock only if it is free right now, all
        /// under __SyncRoot.
        /// </summary>
        private bool TryTakeWriteLock(out bool readersWereActive)
        {
            readersWereActive = false;
            lock (__SyncRoot)
            {
                readerCount++;

                if (writerLock.CurrentCount > 0)
                {
                    // The CurrentCount check avoids a wait call when the lock is clearly taken;
                    // Wait(0) never blocks.
                    if (writerLock.Wait(0))
                    {
                        // Passes takenLock false because __SyncRoot is already held here.
                        ReturnWriteLock(true, out readersWereActive, false);
                        return true;
                    }
                }

                // readerCount stays raised on failure; ReturnWriteLock lowers it after the
                // blocking wait.
                return false;
            }
        }

        /// <summary>
        /// With takenLock true it acquires __SyncRoot itself; with false the caller must already
        /// hold it.
        /// </summary>
        private void ReturnWriteLock(bool taken, out bool readersWereActive, bool takenLock = false)
        {
            readersWereActive = false;

            if (takenLock)
            {
                Monitor.Enter(__SyncRoot);
            }

            try
            {
                readerCount--;

                if (taken)
                {
                    if (highestWaitingWriter == null)
                    {
                        highestWaitingWriter = new AsyncWaiter();
                    }

                    // Set true so the last exiting reader releases readerLock for this writer.
                    highestWaitingWriter.ProcessAtExit = true;

                    // Read under the lock, so readers granted later are queued on the waiter and
                    // are not counted here.
                    readersWereActive = lockOwnerCount > 0;
                    return;
                }

                // This writer gave up; if the previous writer left its waiter for pending writers
                // and none remain, the queued readers would otherwise wait forever, so they are
                // granted now.
                if (highestWaitingWriter?.ProcessAtExit == false && readerCount == 0)
                {
                    ResetWriteWaiterInfoAndDequeueWaitersIfOwned();
                }
            }
            finally
            {
                if (takenLock)
                {
                    Monitor.Exit(__SyncRoot);
                }
            }
        }

        /// <summary>
        /// Called under no lock after a failed reader wait; a readerLock release may have arrived
        /// between the timeout and here.
        /// </summary>
        private void WaitForAndThenReleaseWriteLock()
        {
            lock (__SyncRoot)
            {
                // Consumes such a late release so the count does not stay at 1 and let a later
                // writer pass readers that still hold the lock.
                if (readerLock.CurrentCount > 0)
                {
                    readerLock.Wait();
                }

                ReleaseWriteLock(false);
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when no waiter exists, i.e. no writer holds or is
        /// pending for the write lock.
        /// </summary>
        private void ExitWriteLockOrTransferToNextPending(bool takeReadLock)
        {
            ThrowIfDisposed();
            lock (__SyncRoot)
            {
                if (highestWaitingWriter == null)
                {
                    throw new InvalidOperationException();
                }

                ReleaseWriteLock(takeReadLock);
            }
        }

        /// <summary>
        /// Removes one read owner; throws when there are none.
        /// </summary>
        private void DequeueWaiterAndActivateProcess()
        {
            if (lockOwnerCount == 0)
            {
                throw new InvalidOperationException();
            }

            lockOwnerCount--;

            if (lockOwnerCount == 0)
            {
                // There are no readers, so the writer lock can be taken

                if (highestWaitingWriter?.ProcessAtExit ?? false)
                {
                    // The last reader left while a writer waits for readers, so that writer is
                    // woken.
                    readerLock.Release();
                }
            }
        }

        /// <summary>
        /// Requires a non-null highestWaitingWriter and __SyncRoot held. Queued readers are added
        /// to lockOwnerCount before their semaphore is released, so they already own the lock when
        /// they wake; e.g. 3 queued readers raise the count by 3 and Release(3) wakes all of them.
        /// </summary>
        private void ResetWriteWaiterInfoAndDequeueWaitersIfOwned()
        {
            AsyncWaiter waiter = highestWaitingWriter!;

            waiter.IsReleased = true;

            if (waiter.WaiterSemaphore != null)
            {
                if (waiter.NumCurrentThreads == 0)
                {
                    // No reader ever waited on it, so nobody else will dispose it.
                    waiter.WaiterSemaphore.Dispose();
                }
                else
                {
                    lockOwnerCount += waiter.NumCurrentThreads;
                    waiter.WaiterSemaphore.Release(waiter.NumCurrentThreads);
                }
            }

            highestWaitingWriter = null;
        }

        /// <summary>
        /// One instance is shared by one writer and all readers queued behind it; IsReleased lets a
        /// reader whose wait timed out tell whether it was granted the lock anyway.
        /// </summary>
        private sealed class AsyncWaiter
        {
            public bool ProcessAtExit { get; set; }

            public bool IsReleased { get; set; }

            public SemaphoreSlim? WaiterSemaphore { get; set; }

            public int NumCurrentThreads { get; set; }
        }
    }
}
