namespace Lorvirix.Licensing;

public partial class LicenseCodeJsonFileStore
{
    /// <summary>
    /// Reads the file content with a shared lock and provides it to a callback; the callback is not called
    /// when there is no file or it is empty.
    /// </summary>
    /// <param name="callback">A callback.</param>
    protected override void Read(Action<string> callback)
    {
        Lock(false);
        try
        {
            var json = this.Read();
            if (json != null)
            {
                callback(json);
            }
        }
        finally
        {
            this.Unlock();
        }
    }
}
