using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

// QueuedDispatcher: collects changes for a configuration session and sends them in batches. Signal() queues a batch;
// the dispatch loop (DispatchLoopAsync, running when a break function is given) waits until no further signal comes
// within the interval and then calls FlushQueue. RunLastCycleAsync (RunCycleAsync) publishes a last time under a node lock and stops.
partial class QueuedDispatcher
{
    /// <summary>Starts the dispatcher.</summary>
    public void Start()
    {
        lock (SyncRoot)
        {
            if (m_active)
            {
                return;
            }

            m_active = true;
            if (m_download != null)
            {
                m_instructions = new ConcurrentQueue<DispatchSignal>();
                m_semaphore = new SemaphoreSlim(0);
                m_task = Task.Run(() => DispatchLoopAsync(m_semaphore, m_instructions));
            }
        }
    }

    /// <summary>Queues a flush of the collected changes (one per interval).</summary>
    protected void Signal()
    {
        lock (SyncRoot)
        {
            if (!m_active || m_run)
            {
                return;
            }

            if (m_task == null)
            {
                // no dispatch loop: flush at once
                this.FlushQueue();
                return;
            }

            m_run = true;
            m_instructions.Enqueue(DispatchSignal.ReadOrWrite);
            m_semaphore.Release();
        }
    }

    /// <summary>Sends a message to the client of the session.</summary>
    protected void Upload(JObject message)
    {
        m_upload?.Invoke(message);
    }

    /// <summary>Whether the session stops (the break function says so).</summary>
    protected bool ShouldBreak() => m_download?.Invoke() == true;

    /// <summary>Publishes a last time in the node session the function opens, and stops the dispatcher.</summary>
    internal Task RunLastCycleAsync(Func<Task<ICodabixNodeSession>> produce) => this.RunCycleAsync(produce);

    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        Task task;
        lock (SyncRoot)
        {
            if (!m_active)
            {
                return;
            }

            m_active = false;
            task = m_task;
            if (task != null)
            {
                m_instructions.Enqueue(DispatchSignal.Stop);
                m_semaphore.Release();
            }
        }

        if (task != null && task.Wait(TimeSpan.FromSeconds(10)))
        {
            m_semaphore.Dispose();
        }
    }
}
