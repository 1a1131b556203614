/*
 * Stores a maximum entry time of day after checking it against a one-day range.
 */
#nullable enable
using System;
using Lorvirix;

internal sealed partial class DailyTimeSpan : RangeBase
{
    private readonly TimeSpan _maximumEntryTime;

    public DailyTimeSpan(TimeSpan maximumEntryTime)
    {
        Guard.DenyNull(maximumEntryTime, nameof(maximumEntryTime));
        // The bounds are zero and one day minus one tick (23:59:59.9999999), so a full 24 hours
        // falls outside.
        Guard.DenyOutOfRange(maximumEntryTime, nameof(maximumEntryTime), TimeSpan.Zero, new TimeSpan(1, 0, 0, 0) - TimeSpan.FromTicks(1));

        _maximumEntryTime = maximumEntryTime;
    }
}
