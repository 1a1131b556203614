/*
 * Base for providers that name themselves and create entries from a URI and credentials, with
 * standard disposal.
 */
#nullable enable
using System;

internal abstract partial class ResourceProvider : IDisposable
{
    public abstract String GetProviderName();

    protected abstract DeviceConfig CreateEntry(Uri uri, Credentials credentials);

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
