/*
 * Named value named ValueParameter in three forms: no arguments flags use of the current value, a
 * time pins it to that moment, and a reason number with kind and value describes a comparison.
 */
using System;
using Lorvirix;

internal sealed partial class ValueParameter : NamedValue
{
    private readonly bool m_useCurrent;

    public ValueParameter()
        : base("ValueParameter")
    {
        this.m_useCurrent = true;
    }

    public ValueParameter(DateTime time)
        : base("ValueParameter", time)
    {
        Guard.DenyNull(time, nameof(time));

        this.m_useCurrent = false;
    }

    public ValueParameter(string reasonNumber, Kind kind, object value)
        : base("ValueParameter", reasonNumber, kind, value)
    {
        // These checks run after the base constructor has already stored the values.
        Guard.DenyNullOrEmpty(reasonNumber, nameof(reasonNumber));
        Guard.DenyNull(kind, nameof(kind));
        Guard.DenyNull(value, nameof(value));

        this.m_useCurrent = false;
    }
}
