/*
 * Action named StatusCondition holding a status name, a data set defaulting to ACTIVE, and a value
 * parameter.
 */
using Lorvirix;

internal sealed partial class StatusCondition : ActionBase
{
    private readonly string m_filePath;
    private readonly string m_dataSet;
    private readonly ValueParameter m_parameter;

    public StatusCondition(string statusName, string dataSet = "ACTIVE", ValueParameter parameter = null)
        : base("StatusCondition")
    {
        Guard.DenyNullOrEmpty(statusName, nameof(statusName));

        this.m_filePath = statusName;
        this.m_dataSet = dataSet;
        // A null parameter becomes a parameterless ValueParameter, which flags use of the current
        // value.
        this.m_parameter = parameter ?? new ValueParameter();
    }
}
