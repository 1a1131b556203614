/// <summary>
/// Generic iterable whose GetEnumerator returns a typed iterator, alongside untyped access.
/// </summary>
internal interface ITypedIterable<T> : IIterableSource
{
    ITypedIterator<T> GetEnumerator();
}
