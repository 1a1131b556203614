internal sealed partial class BindingDescriptor
{
    private readonly CsvSource source;
    private readonly Handler handler;
    private readonly string name;

    /// <summary>
    /// Stores the source, handler and name as given. None of them is checked for null.
    /// </summary>
    public BindingDescriptor(CsvSource source, Handler handler, string name)
    {
        this.source = source;
        this.handler = handler;
        this.name = name;
    }
}
