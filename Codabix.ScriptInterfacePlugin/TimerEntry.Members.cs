using System;
using System.Threading;

// A timer of a script: fires its subscription once or every interval until cancelled.
internal sealed partial class TimerEntry
{
    private Timer r_timer;

    private bool r_cancelled;

    public long GetId() => r_id;

    private void Schedule()
    {
        r_dueTime = Environment.TickCount64 + r_interval;
        // one shot: a repeating timer is set again once its callback has run (a callback waiting for the node lock does not pile up)
        r_timer = new Timer(_ => Fire());
        r_timer.Change(r_interval, Timeout.Infinite);
    }

    private void Fire()
    {
        if (r_cancelled)
        {
            return;
        }
        r_dueTime += r_interval;
        r_subscription.Invoke(Array.Empty<object>());
        if (!r_repeat)
        {
            Cancel();
        }
        else if (!r_cancelled)
        {
            try
            {
                r_timer.Change(r_interval, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
                // cancelled on another thread while the callback ran
            }
        }
    }

    public void Cancel()
    {
        if (r_cancelled)
        {
            return;
        }
        r_cancelled = true;
        r_timer?.Dispose();
        r_subscription.Release();
    }
}
