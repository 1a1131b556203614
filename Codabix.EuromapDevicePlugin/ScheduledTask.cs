internal sealed partial class ScheduledTask : OutcomeSource<CommandBinding>
{
    private readonly string m_label;
    private readonly DeviceSession m_session;
    private readonly string m_fileName;
    private readonly ValueParameter m_parameter;
    private readonly TimedEntry m_entry;
    private readonly ChannelOptions m_options;
    private readonly RangeBase m_range;
    /// <summary>
    /// Filled from the params argument, so callers may list names inline. With none listed it is an
    /// empty array.
    /// </summary>
    private readonly string[] m_names;
    private string m_resolvedFileName;

    /// <summary>
    /// Leaves the file name null. The longer constructor chains here and then sets it.
    /// </summary>
    public ScheduledTask(string name, string label, DeviceSession session, ValueParameter parameter, TimedEntry entry, ChannelOptions options, RangeBase range, params string[] names)
        : base(name)
    {
        this.m_label = label;
        this.m_session = session;
        this.m_parameter = parameter;
        this.m_entry = entry;
        this.m_options = options;
        this.m_range = range;
        this.m_names = names;
    }

    public ScheduledTask(string name, string label, DeviceSession session, string fileName, ValueParameter parameter, TimedEntry entry, ChannelOptions options, RangeBase range, params string[] names)
        : this(name, label, session, parameter, entry, options, range, names)
    {
        // Set only after the chained constructor has stored all other fields.
        this.m_fileName = fileName;
    }
}
