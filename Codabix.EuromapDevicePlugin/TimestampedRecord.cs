/*
 * Timestamped flag, with false passed to the base flag, that carries a name, an integer index and
 * a text without checks. The timestamp goes to the base.
 */
using System;

internal sealed partial class TimestampedRecord : TimestampedFlag
{
    private readonly string name;
    private readonly int index;
    private readonly string text;

    public TimestampedRecord(string name, int index, string text, DateTimeOffset timestamp) : base(false, timestamp)
    {
        this.name = name;
        this.index = index;
        this.text = text;
    }
}
