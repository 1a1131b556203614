/// <summary>
/// Typed iterator whose Current hides the object-returning Current, plus Dispose.
/// </summary>
internal interface ITypedIterator<T> : IUntypedIterator, IResettable
{
    new T Current();
}
