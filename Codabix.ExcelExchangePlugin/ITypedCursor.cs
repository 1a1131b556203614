/// <summary>
/// Refreshable cursor whose CurrentObject is redeclared with new to return T.
/// </summary>
interface ITypedCursor<T> : ICursor, IRefreshable
{
    new T CurrentObject();
}
