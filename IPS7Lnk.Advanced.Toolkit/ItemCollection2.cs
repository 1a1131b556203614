using System.Collections.ObjectModel;

internal sealed class ItemCollection2 : Collection<LogEntry>
{
    public ItemCollection2()
    {
    }
}
