using Lorvirix;

internal sealed partial class StatusCondition : ActionBase
{
    private readonly string m_statusName;
    private readonly string m_state;
    private readonly ValueParameter m_parameter;

    public StatusCondition(string statusName, string state = "ACTIVE", ValueParameter parameter = null)
        : base("StatusCondition")
    {
        Guard.DenyNullOrEmpty(statusName, nameof(statusName));

        this.m_statusName = statusName;
        this.m_state = state;
        this.m_parameter = parameter ?? new ValueParameter();
    }
}
