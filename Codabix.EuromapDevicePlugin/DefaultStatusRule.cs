using Lorvirix;

internal sealed partial class DefaultStatusRule : ActionBase
{
    private readonly string m_filePath;
    private readonly string m_dataSet;
    private readonly ValueParameter m_parameter;

    /// <summary>
    /// Data set defaults to ACTIVE.
    /// </summary>
    public DefaultStatusRule(string statusName, string dataSet = "ACTIVE", ValueParameter parameter = null)
        : base("DefaultStatusRule")
    {
        Guard.DenyNullOrEmpty(statusName, nameof(statusName));

        // The status name is kept in the file path field.
        this.m_filePath = statusName;
        this.m_dataSet = dataSet;
        // A null parameter becomes a parameterless ValueParameter, which flags use of the current
        // value.
        this.m_parameter = parameter ?? new ValueParameter();
    }
}
