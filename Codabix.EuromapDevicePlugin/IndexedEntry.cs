/// <summary>
/// Config flag, with false passed to the base flag, that stores a name, an integer index and a text
/// as given, without checks.
/// </summary>
internal sealed class IndexedEntry : ConfigFlag
{
    private readonly string name;
    private readonly int index;
    private readonly string text;

    public IndexedEntry(string name, int index, string text) : base(false)
    {
        this.name = name;
        this.index = index;
        this.text = text;
    }
}
