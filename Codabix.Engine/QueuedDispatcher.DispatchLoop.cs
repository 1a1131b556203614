/*
 * Runs the background loop that batches dispatch signals. Every release of the semaphore must have
 * a matching queued signal, or the loop throws. A Stop signal ends the loop at any point.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

partial class QueuedDispatcher
{
    private async Task DispatchLoopAsync(SemaphoreSlim semaphore, ConcurrentQueue<DispatchSignal> queue)
    {
        while (true)
        {
            await semaphore.WaitAsync();

            DispatchSignal instruction;

            if (!queue.TryDequeue(out instruction))
            {
                throw new InvalidOperationException();
            }

            if (instruction == DispatchSignal.Stop)
            {
                return;
            }

            // Keeps taking signals until m_interval milliseconds pass with none arriving. With 200
            // ms, signals at 0, 100 and 250 ms lead to a single flush at about 450 ms.
            while (await semaphore.WaitAsync(m_interval))
            {
                if (!queue.TryDequeue(out instruction))
                {
                    throw new InvalidOperationException();
                }

                if (instruction == DispatchSignal.Stop)
                {
                    return;
                }
            }

            lock (SyncRoot)
            {
                m_run = false;
                this.FlushQueue();
            }
        }
    }
}
