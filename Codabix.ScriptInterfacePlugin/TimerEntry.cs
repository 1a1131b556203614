internal sealed partial class TimerEntry
{
    private readonly long r_id;
    private readonly int r_interval;
    private readonly bool r_repeat;
    private readonly EventSubscription r_subscription;
    private long r_dueTime;

    public TimerEntry(long r_timerId, int r_timerInterval, bool r_isRepeating, EventSubscription r_eventSubscription)
    {
        r_id = r_timerId;
        r_interval = r_timerInterval;
        r_repeat = r_isRepeating;
        r_subscription = r_eventSubscription;
        Schedule();
    }
}
