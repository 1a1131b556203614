/// <summary>
/// Declares only a Dispose method, without inheriting from IDisposable.
/// </summary>
internal interface IResettable
{
    void Dispose();
}
