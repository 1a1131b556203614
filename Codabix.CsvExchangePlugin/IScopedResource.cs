internal interface IScopedResource : IDisposable
{
    void ReleaseHandle();
}
