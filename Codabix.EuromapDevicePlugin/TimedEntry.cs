/*
 * Named value under one fixed label, built as a default entry, a timestamped entry, or a
 * name-kind-value entry. Only the parameterless form sets isDefault.
 */
using System;
using Lorvirix;

internal sealed partial class TimedEntry : NamedValue
{
    private readonly bool isDefault;

    public TimedEntry() : base(TextLookup.yg(-715687954)) => this.isDefault = true;
    public TimedEntry(DateTime timestamp) : base(TextLookup.yg(-715687954), timestamp)
    {
        Guard.DenyNull(timestamp, TextLookup.yg(-715688915));
        this.isDefault = false;
    }
    public TimedEntry(string name, Kind kind, object value) : base(TextLookup.yg(-715687954), name, kind, value)
    {
        // These checks run after the base constructor has already received the same arguments.
        // Name must be non-empty, and kind and value must be non-null.
        Guard.DenyNullOrEmpty(name, TextLookup.yg(-715693105));
        Guard.DenyNull(kind, TextLookup.yg(-715688934));
        Guard.DenyNull(value, TextLookup.yg(-715688947));
        this.isDefault = false;
    }
}
