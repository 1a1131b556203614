/*
 * Holds a fixed start and end instant, either given explicitly or derived from a predefined range
 * that ends now in UTC.
 */
using System;

namespace Codabix.Web;

public partial class TimeRange
{
    private DateTime _start;
    private DateTime _end;

    public TimeRange(DateTime start, DateTime end)
    {
        // Equal start and end are accepted, and only a start later than the end throws.
        if(start > end)
        {
            throw new ArgumentException("Start date must be earlier than end date");
        }
        SetStart(start);
        SetEnd(end);
    }

    public DateTime Start => _start;

    private void SetStart(DateTime date)
    {
        _start = date;
    }

    public DateTime End => _end;

    private void SetEnd(DateTime date)
    {
        _end = date;
    }

    public static TimeRange Of(PredefinedTimeRange predefinedTimeRange)
    {
        TimeRange timeRange = new TimeRange();

        // End is read from the clock first and each case calls UtcNow again, so the span can be
        // marginally shorter than nominal.
        timeRange.SetEnd(DateTime.UtcNow);

        switch (predefinedTimeRange)
        {
            case PredefinedTimeRange.Today:
                // Local midnight of the current day converted to UTC, so at UTC+2, local midnight
                // becomes 22:00 UTC of the previous day.
                timeRange.SetStart(DateTime.Today.ToUniversalTime());
                break;
            case PredefinedTimeRange.LastMinute:
                timeRange.SetStart(DateTime.UtcNow.Subtract(TimeSpan.FromMinutes(1)));
                break;
            case PredefinedTimeRange.LastHour:
                timeRange.SetStart(DateTime.UtcNow.Subtract(TimeSpan.FromHours(1)));
                break;
            case PredefinedTimeRange.LastDay:
                timeRange.SetStart(DateTime.UtcNow.Subtract(TimeSpan.FromDays(1)));
                break;
            case PredefinedTimeRange.LastWeek:
                timeRange.SetStart(DateTime.UtcNow.Subtract(TimeSpan.FromDays(7)));
                break;
            case PredefinedTimeRange.LastMonth:
                // Months and years have fixed lengths here, 31 and 365 days, whatever the calendar
                // month or leap year.
                timeRange.SetStart(DateTime.UtcNow.Subtract(TimeSpan.FromDays(31)));
                break;
            case PredefinedTimeRange.LastYear:
                timeRange.SetStart(DateTime.UtcNow.Subtract(TimeSpan.FromDays(365)));
                break;
            default:
                throw new NotImplementedException($"Time range {predefinedTimeRange} not implemented");
        }
        return timeRange;
    }
}
