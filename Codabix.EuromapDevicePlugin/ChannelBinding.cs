internal sealed partial class ChannelBinding
{
    private readonly CsvSource source;
    private readonly ActionRequest request;
    private readonly string name;

    /// <summary>
    /// Pairs a source and an action request under a name. The values are stored without checks, so
    /// nulls are kept.
    /// </summary>
    public ChannelBinding(CsvSource source, ActionRequest request, string name)
    {
        this.source = source;
        this.request = request;
        this.name = name;
    }
}
