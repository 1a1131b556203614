internal sealed partial class TimerEntry
{
    private readonly long id;
    private readonly int interval;
    private readonly bool repeat;
    private readonly EventSubscription subscription;
    /// <summary>
    /// Not readonly, unlike the other fields, so it can change after construction.
    /// </summary>
    private long dueTime;

    public TimerEntry(long id, int interval, bool repeat, EventSubscription subscription)
    {
        this.id = id;
        this.interval = interval;
        this.repeat = repeat;
        this.subscription = subscription;
        // Called last, after interval, repeat and subscription have been assigned.
        Schedule();
    }
}
