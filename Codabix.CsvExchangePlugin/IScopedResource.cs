/// <summary>
/// Disposable resource that adds an Activate method to Dispose.
/// </summary>
internal interface IScopedResource : IDisposable
{
    void Activate();
}
