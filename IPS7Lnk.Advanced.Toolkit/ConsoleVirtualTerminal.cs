/*
 * Keeps a flag chosen at construction, defaulting to true, and declares the Win32 kernel32
 * functions for getting a standard handle and for reading and setting a console mode. The
 * declarations are static extern members of a private nested class, so only ConsoleVirtualTerminal
 * can call them.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// Provides access to the virtual terminal mode of the console.
/// </summary>
internal sealed class ConsoleVirtualTerminal
{
    #region 私有字段

    private readonly bool enabled;

    #endregion

    #region 构造函数

    public ConsoleVirtualTerminal(bool enabled = true)
    {
        this.enabled = enabled;
    }

    #endregion

    private sealed class NativeConsoleMethods
    {
        /// <summary>
        /// SetLastError = true lets a caller read the Win32 error code through
        /// Marshal.GetLastWin32Error after a call fails.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetStdHandle", SetLastError = true)]
        public static extern IntPtr GetStdHandle(int nStdHandle);

        [DllImport("kernel32.dll", EntryPoint = "GetConsoleMode", SetLastError = true)]
        public static extern bool GetConsoleMode(IntPtr hConsoleHandle, out uint lpMode);

        [DllImport("kernel32.dll", EntryPoint = "SetConsoleMode", SetLastError = true)]
        public static extern bool SetConsoleMode(IntPtr hConsoleHandle, uint dwMode);
    }
}
