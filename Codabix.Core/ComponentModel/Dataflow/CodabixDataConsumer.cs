/*
 * Base consumer that accepts data only while RunAsync is active, passing each item to a data
 * target created for that run. RunAsync stores the context and token, builds the target from
 * CreateTarget or a plain CodabixDataTarget, and runs RunCoreAsync until it ends or the target
 * finishes first. It then completes the target, or faults it if an exception is thrown, clears the
 * field, and waits for the target to finish. Consume, ConsumeAsync, Complete and Fault all go
 * through EnsureTarget, so they throw once the run has ended.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using Codabix.EntityModel;
using Lorvirix;

namespace Codabix.ComponentModel.Dataflow
{
    public abstract class CodabixDataConsumer<T> : ICodabixDataConsumer<T>, ICodabixDataTargetOwner<T>
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private ICodabixDataTarget<T> target;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CancellationToken cancelToken;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixDataContext context;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        ICodabixDataTarget<T> ICodabixDataTargetOwner<T>.Target => target;

        protected bool Cancel => CancelToken.IsCancellationRequested;

        protected CancellationToken CancelToken => cancelToken;

        private void SetCancelToken(CancellationToken token)
        {
            cancelToken = token;
        }

        protected CodabixDataContext Context
        {
            get
            {
                return context;
            }
            private set
            {
                context = value;
            }
        }

        public bool Consume(T data)
        {
            EnsureTarget();
            return target.Write(data);
        }

        public Task<bool> ConsumeAsync(T data)
        {
            EnsureTarget();
            return target.WriteAsync(data);
        }

        public async Task RunAsync(CodabixDataContext context, CancellationToken token)
        {
            Guard.DenyNull(context, aa.mo(111053778), false);

            // A call made while a run is still active returns at once without running. Because the
            // field is cleared when a run ends, a later call can start a new run.
            if (target != null)
            {
                return;
            }

            Context = context;
            SetCancelToken(token);

            // CreateTarget returns null unless overridden, which selects the fallback target
            // below.
            target = CreateTarget(token);

            if (target == null)
            {
                target = new CodabixDataTarget<T>(token);
            }

            // The completion task is taken now so it can still be awaited after the finally block
            // clears the field.
            Task task = target.Completion;
            try
            {
                Task runTask = RunCoreAsync(context, token);
                // If the target finishes first, runTask is not awaited, so its outcome is not
                // observed here. Complete is still called on the target.
                if (await Task.WhenAny(runTask, task).ConfigureAwait(false) == runTask)
                {
                    await runTask.ConfigureAwait(false);
                }
                Complete();
            }
            catch (Exception exception)
            {
                // Exceptions from RunCoreAsync or from Complete go to the target instead of being
                // thrown.
                Fault(exception);
            }
            finally
            {
                target = null;
            }

            try
            {
                // Only TaskCanceledException is caught; any other failure of the target is thrown
                // to the caller of RunAsync.
                await task.ConfigureAwait(false);
            }
            catch (TaskCanceledException) { }
        }

        protected void Complete()
        {
            EnsureTarget();
            target.Complete();
        }

        protected virtual ICodabixDataTarget<T> CreateTarget(CancellationToken token)
        {
            return null;
        }

        /// <summary>
        /// Cancellation ends the wait early without an exception. A value of 0 returns at once, and
        /// -1 waits until the run's token is cancelled.
        /// </summary>
        protected async Task DelayAsync(int milliseconds)
        {
            try
            {
                await Task.Delay(milliseconds, CancelToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { }
        }

        protected void Fault(Exception exception)
        {
            EnsureTarget();
            target.Fault(exception);
        }

        /// <summary>
        /// By default this does no work and returns only once the token is cancelled, whether
        /// before or after the call.
        /// </summary>
        protected virtual async Task RunCoreAsync(CodabixDataContext context, CancellationToken token)
        {
            TaskCompletionSource<bool> taskCompletionSource = new();
            CancellationTokenRegistration registration = token.Register(delegate
            {
                taskCompletionSource.TrySetResult(true);
            });

            try
            {
                if (token.IsCancellationRequested)
                {
                    taskCompletionSource.TrySetResult(true);
                }
                await taskCompletionSource.Task.ConfigureAwait(false);
            }
            finally
            {
                // Disposing the registration detaches the callback from the token, so nothing
                // stays registered after the method returns.
                registration.Dispose();
            }
        }

        /// <summary>
        /// Throws whenever no run is active: before the first RunAsync and after each run has
        /// ended.
        /// </summary>
        private void EnsureTarget()
        {
            if (target == null)
            {
                throw new InvalidOperationException(aa.mo(111053764));
            }
        }
    }
}
