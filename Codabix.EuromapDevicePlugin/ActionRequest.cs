internal sealed partial class ActionRequest : OutcomeSource<ChannelBinding>
{
    private readonly string m_label;
    private readonly Source m_source;
    private readonly string m_fileName;
    private readonly ValueParameter m_parameter;
    private readonly TimedEntry m_entry;
    private readonly DeviceSession m_session;
    private string m_resolvedFileName;

    /// <summary>
    /// This constructor leaves the file name null. The longer constructor chains here and then sets
    /// it, so both share the same field assignments.
    /// </summary>
    public ActionRequest(string name, string label, Source source, ValueParameter parameter, TimedEntry entry, DeviceSession session = DeviceSession.Default)
        : base(name)
    {
        this.m_label = label;
        this.m_source = source;
        this.m_parameter = parameter;
        this.m_entry = entry;
        this.m_session = session;
    }

    public ActionRequest(string name, string label, Source source, string fileName, ValueParameter parameter, TimedEntry entry, DeviceSession session = DeviceSession.Default)
        : this(name, label, source, parameter, entry, session)
    {
        // Assigned after the chained constructor has stored every other field. With the shorter
        // constructor this field stays null.
        this.m_fileName = fileName;
    }
}
