/// <summary>
/// Holds a string array; the caller's array itself is stored, not a copy.
/// </summary>
sealed class StringList
{
    private readonly string[] items;

    public StringList( params string[] items )
    {
        Lorvirix.Guard.DenyNull( items, nameof( items ), false );
        this.items = items;
    }
}
