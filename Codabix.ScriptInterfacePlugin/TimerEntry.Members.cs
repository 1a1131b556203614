using System;
using System.Threading;

// A timer of a script: fires its subscription once or every interval until cancelled.
internal sealed partial class TimerEntry
{
    private Timer timer;

    private bool cancelled;

    public long GetId() => id;

    private void Schedule()
    {
        dueTime = Environment.TickCount64 + interval;
        // one shot: a repeating timer is set again once its callback has run (a callback waiting for the node lock does not pile up)
        timer = new Timer(_ => Fire());
        timer.Change(interval, Timeout.Infinite);
    }

    private void Fire()
    {
        if (cancelled)
        {
            return;
        }
        dueTime += interval;
        subscription.Invoke(Array.Empty<object>());
        if (!repeat)
        {
            Cancel();
        }
        else if (!cancelled)
        {
            try
            {
                timer.Change(interval, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
                // cancelled on another thread while the callback ran
            }
        }
    }

    public void Cancel()
    {
        if (cancelled)
        {
            return;
        }
        cancelled = true;
        timer?.Dispose();
        subscription.Release();
    }
}
