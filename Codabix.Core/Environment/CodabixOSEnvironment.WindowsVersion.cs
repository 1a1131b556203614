namespace Codabix.Environment;

public static partial class CodabixOSEnvironment
{
    /// <summary>
    /// Reads the real Windows version with RtlGetVersion (not affected by compatibility shims); false on other systems.
    /// </summary>
    private static unsafe bool GetMainWindowsVersion(out WindowsVersion windowsVersion)
    {
        windowsVersion = default;

        if (!OperatingSystem.IsWindows())
            return false;

        windowsVersion.DwOSVersionInfoSize = sizeof(WindowsVersion);

        fixed (WindowsVersion* versionPointer = &windowsVersion)
        {
            return DllImports.RtlGetVersion((nint)versionPointer) == 0;
        }
    }
}
