namespace Codabix.Threading
{
    /// <summary>
    /// A reader/writer lock that can be entered synchronously and asynchronously.
    /// </summary>
    public interface ICodabixAsyncReaderWriterLock : IDisposable
    {
        void EnterReadLock(CancellationToken cancellationToken);

        Task EnterReadLockAsync(CancellationToken cancellationToken);

        void EnterWriteLock(CancellationToken cancellationToken);

        Task EnterWriteLockAsync(CancellationToken cancellationToken);

        bool TryEnterReadLock(int millisecondsTimeout, CancellationToken cancellationToken);

        Task<bool> TryEnterReadLockAsync(int millisecondsTimeout, CancellationToken cancellationToken);

        bool TryEnterWriteLock(int millisecondsTimeout, CancellationToken cancellationToken);

        Task<bool> TryEnterWriteLockAsync(int millisecondsTimeout, CancellationToken cancellationToken);

        void DowngradeWriteLockToReadLock();

        void ExitReadLock();

        void ExitWriteLock();
    }
}
