internal sealed partial class CommandBinding
{
    private readonly CsvSource m_source;
    private readonly ScheduledTask m_task;
    private readonly string m_text;

    public CommandBinding(CsvSource source, ScheduledTask task, string text)
    {
        this.m_source = source;
        this.m_task = task;
        this.m_text = text;
    }
}
