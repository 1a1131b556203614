/// <summary>
/// Defines cursor contracts: a source creates an untyped cursor, while a typed iterable returns a
/// cursor that can also be refreshed and whose Current hides the object-returning one with a T
/// result.
/// </summary>
internal interface IIterable<T> : IIterableSource
{
    ITypedCursor<T> GetEnumerator();
}

internal interface IIterableSource
{
    ICursor CreateCursor();
}

internal interface ITypedCursor<T> : ICursor, IRefreshable
{
    [System.Runtime.CompilerServices.SpecialName]
    new T Current();
}

internal interface IRefreshable
{
    void Refresh();
}

internal interface ICursor
{
    bool MoveNext();

    object Current();
    
    void Reset();
}
