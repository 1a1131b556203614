/*
 * Per-channel options: enabled and optional flags, a parameter name taken from the reason number,
 * and optionally an operator kind with a value.
 */
using Lorvirix;

internal sealed partial class ChannelOptions
{
    private bool m_enabled;
    private bool m_optional;
    private string m_parameterName;
    private Kind? m_kind;
    private object m_value;

    public ChannelOptions(string reasonNumber, bool enabled, bool optional)
    {
        // Rejects null or empty input before any setter runs.
        Guard.DenyNullOrEmpty(reasonNumber, nameof(reasonNumber));

        this.SetEnabled(enabled);
        this.SetOptional(optional);
        this.SetParameterName(reasonNumber);
    }

    public ChannelOptions(string reasonNumber, bool enabled, Kind? kind, object value)
        : this(reasonNumber, enabled, false)
    {
        this.SetOperator(kind);
        this.Value = value;
    }
}
