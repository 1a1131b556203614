/*
 * Runs one publish cycle per activation, inside a session that the given factory supplies.
 */
using System;
using System.Threading.Tasks;

partial class QueuedDispatcher
{
    private async Task RunCycleAsync(Func<Task<ICodabixNodeSession>> produce)
    {
        if (m_active == false)
        {
            return;
        }

        if (NodeStore.GetActiveSession() != null)
        {
            throw new InvalidOperationException();
        }

        // Cleared before the factory is awaited, so a call made during that await sees false and
        // returns early.
        m_active = false;

        using (var session = await produce())
        {
            this.Publish();
        }

        if (m_download != null)
        {
            // Stop is queued before the release so that the loop's dequeue finds an entry, and the
            // task and semaphore are disposed only after the loop has returned.
            m_instructions.Enqueue(DispatchSignal.Stop);
            m_semaphore.Release();
            await m_task;

            m_task.Dispose();
            m_semaphore.Dispose();
        }
    }
}
