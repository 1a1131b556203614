using System;
using System.Runtime.InteropServices;

[System.Security.SuppressUnmanagedCodeSecurity]
internal static class ConsoleNative
{
	internal static class ConsoleApi
	{
		[DllImport("kernel32.dll", EntryPoint = "AttachConsole", SetLastError = true)]
		public static extern bool AttachConsole(int processId);

		[DllImport("kernel32.dll", EntryPoint = "FreeConsole", SetLastError = true)]
		public static extern bool FreeConsole();

		[DllImport("kernel32.dll", EntryPoint = "GetConsoleWindow", SetLastError = true)]
		public static extern IntPtr GetConsoleWindow();

		[DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId", SetLastError = true)]
		public static extern uint GetCurrentThreadId();

		[DllImport("kernel32.dll", EntryPoint = "GetOEMCP", SetLastError = true)]
		public static extern uint GetOEMCP();

		[DllImport("coreloc.dll", EntryPoint = "GetOEMCP", SetLastError = true)]
		public static extern uint GetOEMCPFromCoreloc();

		[DllImport("kernel32.dll", EntryPoint = "LoadLibraryW", CharSet = CharSet.Unicode, SetLastError = true, ExactSpelling = true)]
		public static extern IntPtr LoadLibraryW(string fileName);
	}
}
