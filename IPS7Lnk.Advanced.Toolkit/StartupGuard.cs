internal static class StartupGuard
{
    static StartupGuard()
    {
        if (!HardwareFingerprint.IsInitialized())
        {
            // Any exception from dlerror is swallowed, so it never escapes this type initializer.
            try
            {
                UnixLibraryNative.DlNative.dlerror();
            }
            catch
            {
            }
        }
    }
}
