using System;
using System.Threading.Tasks;
using System.Threading;
using System.Diagnostics;
using System.Runtime.ExceptionServices;

namespace Codabix.Threading.Utils
{
    /// <summary>Represents a synchronisation mechanism for a cancellable operation that may or may not cancel synchronously.</summary>
    [Obsolete("There is currently no known use case for this class - you should supply a CancellationToken to the underlying operation" +
        " if possible and create a linked CancellationTokenSource in order to apply a timeout.")]
    public class CodabixOperationCancelHandler : IDisposable
    {
        // Through the current implementation, consistent behaviour can be expected by preferring use of SemaphoreSlim as an awaiter
        // over the equivalent AutoResetEvent structure, as the former uses a thread-permit pattern as opposed to the latter's
        // sequential atomic set/unset.
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly SemaphoreSlim AwaitEvent;

        public CodabixOperationCancelHandler()
        {
            AwaitEvent = new SemaphoreSlim(0);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Allows a cancellable operation to be waited on, subject to an optional timeout or cancellation, for which there
        /// is no optional synchronous handler mechanism for cancellation, and one which is not able to be executed on
        /// the cancelling thread.
        /// </summary>
        /// <typeparam name="T">The return type of the task.</typeparam>
        /// <param name="operation">The future/task to be awaited.</param>
        /// <param name="cancelHandler">A means of cancelling the task.</param>
        /// <param name="timeout">A timeout value in milliseconds.</param>
        /// <param name="token">A cancellation for terminating the wait for the task.</param>
        /// <returns>The return value of the future task.</returns>
        /// <exception cref="OperationCanceledException"></exception>
        public async Task<T> RunCancellableOperation<T>(
            Func<Task<T>> operation,
            Action cancelHandler,
            int timeout,
            CancellationToken? token = null)
        {
            /** Outer access data - to ensure we do not send a cancellation request after the task has been awaited. */
            T returnValue = default;
            var isCompleted = false;
            var sync = new object();
            var canCancel = true;
            var canSend = true;

            // Exception thrown by the operation
            object outerException = null;

            void CancelHandlerFunc()
            {
                lock (sync)
                {
                    if (Equals(isCompleted, true))
                        return;

                    if (!canCancel) 
                        return;

                    canSend = false;

                    // Add 1 to the semaphore.
                    AwaitEvent.Release();
                }
            }

            async Task<bool> InnerTask()
            {
                // Wait for a cancellation request, the completion
                // of the operation or the timeout.
                var abortable = await AwaitEvent.WaitAsync(timeout);

                bool waitAbortingThread;
                bool abortOperation;

                lock (sync)
                {
                    isCompleted = true;
                    
                    // If the wait timed out while a release was
                    // already issued, consume that release.
                    waitAbortingThread =
                        !abortable && (!canSend || !canCancel);

                    // Abort if cancellation was requested or the
                    // wait timed out.
                    abortOperation = !canSend || !abortable;
                }

                if (waitAbortingThread)
                    AwaitEvent.Wait();

                if(abortOperation)
                {
                    cancelHandler();
                }

                return abortOperation;
            }

            if (token.HasValue)
            {
                if(token.Value.CanBeCanceled || token.Value.IsCancellationRequested)
                    token.Value.ThrowIfCancellationRequested();
            }

            var registration = token?.Register(CancelHandlerFunc);
            var abortTask = InnerTask();

            try
            {
                returnValue = await operation();
            }
            catch(Exception e)
            {
                outerException = e;
            }
            finally
            {
                registration?.Dispose();

                lock (sync)
                {
                    if (!isCompleted && canSend)
                    {
                        canCancel = false;
                        AwaitEvent.Release();
                    }
                }
            }

            // The wait was aborted by cancellation or timeout.
            if(await abortTask)
            {
                throw new OperationCanceledException();
            }

            // Rethrow an exception of the underlying call,
            // preserving its stack trace.
            if(outerException != null)
            {
                if (!(outerException is Exception exception))
                    throw (Exception)outerException;

                ExceptionDispatchInfo.Capture(exception).Throw();
            }

            return returnValue;
        }

        /// <summary>
        /// Allows a cancellable operation to be waited on, subject to an optional timeout and cancellation, for which there
        /// is no optional synchronous handler mechanism for cancellation, and one which is not able to be executed on
        /// the cancelling thread. This overload supports operations for which there are no return values.
        /// </summary>
        /// <param name="operation">The future/task to be awaited.</param>
        /// <param name="cancelHandler">A means of cancelling the task.</param>
        /// <param name="timeout">A timeout value in milliseconds.</param>
        /// <param name="token">A cancellation for terminating the wait for the task.</param>
        /// <returns>A task that completes when the operation has completed.</returns>
        /// <exception cref="OperationCanceledException"></exception>
        public Task RunCancellableOperation(
            Func<Task> operation,
            Action cancelHandler,
            int timeout,
            CancellationToken? token = null)
        {
            return RunCancellableOperation(async () =>
            {
                await operation();
                return false;
            }, cancelHandler, timeout, token);
        }

        #region Dispose Pattern

        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                // Dispose managed objects
                AwaitEvent.Dispose();
            }
        }

        #endregion
    }
}
