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
        Guard.DenyNullOrEmpty(reasonNumber, nameof(reasonNumber));

        this.Set(enabled);
        this.SetOptional(optional);
        this.Set(reasonNumber);
    }

    public ChannelOptions(string reasonNumber, bool enabled, Kind? kind, object value)
        : this(reasonNumber, enabled, false)
    {
        this.Set(kind);
        this.Value = value;
    }
}
