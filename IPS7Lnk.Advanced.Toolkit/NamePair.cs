/// <summary>
/// Represents a pair of names.
/// </summary>
internal sealed class NamePair
{
    private string first;
    private string second;

    public NamePair(string first, string second)
    {
        this.first = first;
        this.second = second;
    }

    public override string ToString()
    {
        // Formats both names with one resource string; a null name is rendered as empty.
        return string.Format(ResourceStrings.GetString(-1055692198), first, second);
    }
}
