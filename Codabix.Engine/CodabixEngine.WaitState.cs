using System;

namespace Codabix.Engine
{
    public static partial class CodabixEngine
    {
        private sealed partial class WaitState
        {
            /// <summary>
            /// The work item that the thread-pool monitor queues: it signals that the thread pool still runs work items.
            /// After the monitor has ended (it takes <see cref="lockObject"/> before it disposes the semaphore) the signal is dropped.
            /// </summary>
            public void Signal(object? state)
            {
                lock (this.lockObject)
                {
                    try
                    {
                        this.semaphore.Release();
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }
        }
    }
}
