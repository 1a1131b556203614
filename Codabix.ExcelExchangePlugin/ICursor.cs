/// <summary>
/// Cursor contract: advance with MoveNext, read CurrentObject, start over with Reset.
/// </summary>
interface ICursor
{
    bool MoveNext();

    object CurrentObject();

    void Reset();
}
