internal sealed partial class CommandBinding
{
    private readonly CsvSource m_source;
    private readonly ScheduledTask m_task;
    private readonly string m_fileName;

    /// <summary>
    /// Stores the CSV source, scheduled task and file name as given. No argument is checked for
    /// null.
    /// </summary>
    public CommandBinding(CsvSource source, ScheduledTask task, string fileName)
    {
        this.m_source = source;
        this.m_task = task;
        this.m_fileName = fileName;
    }
}
