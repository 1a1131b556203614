/// <summary>
/// Cursor source that also returns a typed cursor from GetEnumerator.
/// </summary>
interface ITypedCollection<T> : ICursorSource
{
    ITypedCursor<T> GetEnumerator();
}
