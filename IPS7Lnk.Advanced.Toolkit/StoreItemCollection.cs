using System.Collections.ObjectModel;

/// <summary>
/// Plain mutable collection of NamePair with no checks on insert or duplicates.
/// </summary>
internal sealed class StoreItemCollection : Collection<NamePair>
{
    public StoreItemCollection()
    {
    }
}
