using System;

/// <summary>
/// Defines a flag together with the time it applies to.
/// </summary>
internal class TimestampedFlag
{
    private readonly bool m_once;
    private readonly DateTimeOffset m_applicableTime;

    /// <summary>
    /// Both values are fixed at construction; the flag is bound to applicableTime.
    /// </summary>
    public TimestampedFlag(bool once, DateTimeOffset applicableTime)
    {
        this.m_once = once;
        this.m_applicableTime = applicableTime;
    }
}
