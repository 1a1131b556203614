/// <summary>
/// Iterator over objects with MoveNext, Current and Reset, shaped like IEnumerator.
/// </summary>
internal interface IUntypedIterator
{
    bool MoveNext();

    object Current();

    void Reset();
}
