/*
 * Counts running background operations so that shutdown can refuse new ones and wait until those
 * still running have ended. BeginOperation and EndOperation adjust the counter under __SyncRoot;
 * Shut sets the shutting-down flag once, and if operations are still running it creates a
 * semaphore that EndOperation releases when the count reaches zero. The optional callback runs
 * after new operations are blocked but before the wait, and the semaphore is disposed and cleared
 * once the wait is over.
 */
namespace Codabix.Threading
{
    public class CodabixBackgroundOperationTracker
    {
        private readonly object __SyncRoot = new object();

        private long backgroundOperations = 0;
        private SemaphoreSlim? backgroundOperationsFinished;

        private bool shuttingDown;

        public CodabixBackgroundOperationTracker()
        {

        }

        public void BeginOperation()
        {
            lock (__SyncRoot)
            {
                if (shuttingDown)
                { 
                    throw new InvalidOperationException();
                }

                // Overflow throws instead of wrapping to a negative count.
                checked
                {
                    backgroundOperations++;
                }
            }
        }

        public void EndOperation()
        {
            lock (__SyncRoot)
            {
                if (backgroundOperations <= 0)
                {
                    throw new InvalidOperationException();
                }

                backgroundOperations--;

                // The semaphore exists only while Shut is waiting; with max count 1 it is released
                // exactly once, when the last operation ends.
                if (backgroundOperationsFinished != null && backgroundOperations == 0)
                {
                    backgroundOperationsFinished.Release();
                }
            }
        }

        public void Shutdown(Action? beforeWaitCallback = null)
        {
            // With isAsync false the method never awaits, so the ValueTask is already complete and
            // GetResult just returns or rethrows.
            Shut(isAsync: false, beforeWaitCallback).GetAwaiter().GetResult();
        }

        public ValueTask ShutdownAsync(Action? beforeWaitCallback = null)
        {
            return Shut(isAsync: true, beforeWaitCallback);
        }

        private async ValueTask Shut(bool isAsync, Action? beforeWaitCallback = null)
        {
            SemaphoreSlim finished;

            // Disable any more background calls from coming in.

            lock (__SyncRoot)
            {
                if (shuttingDown)
                {
                    // Shutdown can run only once; a second call throws even after the first has
                    // finished.
                    throw new InvalidOperationException();
                }
                shuttingDown = true;

                if (backgroundOperations == 0)
                {
                    return;
                }

                backgroundOperationsFinished = finished = new SemaphoreSlim(0, 1);
            }

            // Invoked outside the lock, so it may itself call EndOperation.
            beforeWaitCallback?.Invoke();

            if (isAsync)
            {
                await finished.WaitAsync();
            } else
            {
                finished.Wait();
            }

            lock (__SyncRoot)
            {
                finished.Dispose();
                backgroundOperationsFinished = null;
            }
        }
    }
}
