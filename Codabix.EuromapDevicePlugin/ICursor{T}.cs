/// <summary>
/// Typed, resettable cursor whose T0-returning GetCurrent hides the object-returning one.
/// </summary>
internal interface ICursor<T0> : ICursor, IResettable
{
    [System.Runtime.CompilerServices.SpecialName]
    T0 GetCurrent();

}
