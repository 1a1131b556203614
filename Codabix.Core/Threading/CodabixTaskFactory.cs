using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Codabix.Threading
{
    ///<summary>A TaskFactory implementation designed to minimise CurrentContext leakage between asynchronous operations.</summary>
    ///<remarks>
    /// By default, it is not typically considered best practice to use Task.Start or Task.Run from unmanaged threads, typically because the
    /// underlying operation is created on a default or best-effort guess at an appropriate synchronisation context.
    ///
    /// However, in reality, this functionality has a useful set of uses in large applications where standardised concurrency is challenging.
    ///
    /// Even where effort is taken by the programmer to limit leakage (typically through the use of `ConfigureAwait(bool)`, this is not
    /// typically an exhaustive or complete means of preventing "leakage" of context across the application.</remarks>
    public static class CodabixTaskFactory
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly object Sync = new();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly List<CallContextChangedDelegate> CallContextChangedDelegates = new List<CallContextChangedDelegate>();

        private static void InvokeCallContextChange(bool isTaskStart, Action internalCall)
        {
            List<CallContextChangedDelegate> handlers;
            // Handlers are copied under the lock and invoked outside it, so a handler can add or
            // remove handlers without changing the list being iterated.
            lock (Sync)
                handlers = new List<CallContextChangedDelegate>(CallContextChangedDelegates);

            var completionDelegates = new List<CallContextChangeCompletedDelegate>(2);
            foreach (var handler in handlers)
            {
                // temporary is true only when there is a call to wrap. With a null call, each
                // completion delegate runs right after all handlers have run.
                var completionDelegate = handler.Invoke(isTaskStart, internalCall != null);
                if (completionDelegate != null)
                    completionDelegates.Add(completionDelegate);
            }

            // Completion delegates run even if the wrapped call throws, in handler registration
            // order. If a handler throws, this point is never reached and no completion delegate
            // runs.
            try
            {
                internalCall?.Invoke();
            }
            finally
            {
                foreach(var completionDelegate in completionDelegates)
                {
                    completionDelegate();
                }
            }
        }

        public static void AddCallContextChangedDelegate(CallContextChangedDelegate handler)
        {
            lock (Sync)
                CallContextChangedDelegates.Add(handler);
        }


        public static void RemoveCallContextChangedDelegate(CallContextChangedDelegate handler)
        {
            lock(Sync)
                CallContextChangedDelegates.Remove(handler);
        }

        /// <summary>Represents a Task that is suitable for use from a dangerous context.</summary>
        /// <param name="function">The task function.</param>
        /// <returns>The completion task.</returns>
        public static Task Start(Func<Task> function)
        {
            return Task.Run(() => WrapTaskExecution(function));
        }

        public static Thread CreateThread(ThreadStart start)
        {
            // Handlers run on the new thread once it is started, not when it is created. The
            // returned thread is not started.
            return new Thread(() => InvokeCallContextChange(true, () => start()));
        }

        public static void WrapCallContextChange(Action action)
        {
            InvokeCallContextChange(false, action);
        }


        public static async Task WrapTaskExecution(Func<Task> function, bool wrapForUnhandledExceptions = false)
        {
            if (wrapForUnhandledExceptions == false)
            {
                // Runs on the thread executing this method, before the function starts. The change
                // is not temporary.
                InvokeCallContextChange(true, null);
                await function();
            }
            else await UnhandledExceptionHandler.RunAsync(() => WrapTaskExecution(function));
        }

        public static async Task<T> WrapTaskExecution<T>(Func<Task<T>> function)
        {
            InvokeCallContextChange(true, null);
            var result = await function.Invoke();
            return result;
        }

        public delegate void CallContextChangeCompletedDelegate();

        /// <summary>Provides a mechanism for callback delegation of the occurrence of asynchronous activity,
        /// such as <see cref="Task.Start()"/>, in order to assist callers in resolving certain classes of
        /// error that can occur within or around asynchronous functions.</summary>
        /// <param name="isTaskStart">Whether the call is marking the opening of a new task</param>
        /// <param name="temporary">Whether the change only applies for the duration of a wrapped call.</param>
        public delegate CallContextChangeCompletedDelegate CallContextChangedDelegate(bool isTaskStart, bool temporary);
    }
}
