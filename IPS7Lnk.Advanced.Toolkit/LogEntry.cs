using IPS7LnkR = IPS7Lnk;

internal sealed partial class LogEntry
{
    private string message;
    private bw dbId;
    private int controllerId;
    private DeviceAttribute dbType;
    private object value;

    public LogEntry(int nControllerId, DeviceAttribute dbType, bw dbId, object dataValue, string dataMessage)
    {
        controllerId = nControllerId;
        this.dbType = dbType;
        this.dbId = dbId;
        value = dataValue;
        message = dataMessage;
    }

    public override string ToString()
    {
        return string.Format(ResourceStrings.caa(-1055692177), controllerId, dbType, value);
    }
}
