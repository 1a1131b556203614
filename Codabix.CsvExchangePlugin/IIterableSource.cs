/// <summary>
/// Non-generic source that hands out an untyped iterator over its items.
/// </summary>
internal interface IIterableSource
{
    IUntypedIterator GetUntypedIterator();
}
