/// <summary>
/// Non-generic cursor contract made of IsActive, an object-returning GetCurrent, and Refresh.
/// </summary>
internal interface ICursor
{
    bool IsActive();

    object GetCurrent();

    void Refresh();
}
