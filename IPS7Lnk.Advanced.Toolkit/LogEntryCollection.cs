using System.Collections.ObjectModel;

internal sealed class LogEntryCollection : Collection<LogEntry>
{
    public LogEntryCollection()
    {
    }
}
