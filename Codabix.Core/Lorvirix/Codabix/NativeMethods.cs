using System.Runtime.InteropServices;
using System.Runtime.Versioning;

namespace Lorvirix.Codabix;

/// <summary>
/// Windows API used by the licensing messages (<see cref="Lorvirix.Licensing.LicenseExtensions"/>).
/// Windows only: callers check the platform first.
/// </summary>
internal static class NativeMethods
{
    /// <summary>
    /// Shows a message box (user32 <c>MessageBoxW</c>) and returns the button the user pressed.
    /// </summary>
    [SupportedOSPlatform("windows")]
    [DllImport("user32.dll", EntryPoint = "MessageBoxW", CharSet = CharSet.Unicode)]
    internal static extern MessageBoxResult MessageBox(IntPtr hWnd, string text, string caption, MessageBoxOptions options);

    /// <summary>
    /// The <c>uType</c> flags of <c>MessageBox</c>.
    /// </summary>
    [Flags]
    internal enum MessageBoxOptions : uint
    {
        AbortRetryIgnore = 0x00000002,
        IconWarning = 0x00000030,
        SystemModal = 0x00001000,
    }

    /// <summary>
    /// The return values of <c>MessageBox</c>.
    /// </summary>
    internal enum MessageBoxResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2,
        Abort = 3,
        Retry = 4,
        Ignore = 5,
        Yes = 6,
        No = 7,
    }
}
