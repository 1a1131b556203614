internal sealed partial class LogEntry
{
    private string message;
    private LogValueKind valueKind;
    private int controllerId;
    private DeviceAttribute dbType;
    private object value;

    /// <summary>
    /// Stores each argument unchanged, with no validation.
    /// </summary>
    public LogEntry(int nControllerId, DeviceAttribute dbType, LogValueKind valueKind, object dataValue, string dataMessage)
    {
        controllerId = nControllerId;
        this.dbType = dbType;
        this.valueKind = valueKind;
        value = dataValue;
        message = dataMessage;
    }

    /// <summary>
    /// Formats the controller id, dbType and value through a resource format string; message and
    /// valueKind are not part of the text.
    /// </summary>
    public override string ToString()
    {
        return string.Format(ResourceStrings.caa(-1055692177), controllerId, dbType, value);
    }
}
