using System;
using System.Drawing;
using System.Runtime.InteropServices;

[System.Security.SuppressUnmanagedCodeSecurity]
internal static class UserNative
{
	internal static class UserApi
	{
		[DllImport("user32.dll", EntryPoint = "CallNextHookEx", SetLastError = true)]
		public static extern IntPtr CallNextHookEx(IntPtr hook, int code, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", EntryPoint = "GetWindowRect", SetLastError = true)]
		public static extern bool GetWindowRect(IntPtr window, ref Rectangle rect);

		[DllImport("user32.dll", EntryPoint = "MoveWindow", SetLastError = true)]
		public static extern bool MoveWindow(IntPtr window, int x, int y, int width, int height, bool repaint);

		[DllImport("user32.dll", EntryPoint = "SendMessage", SetLastError = true)]
		public static extern IntPtr SendMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", EntryPoint = "SetWindowsHookEx", SetLastError = true)]
		public static extern IntPtr SetWindowsHookEx(g hookType, HookProcedure callback, IntPtr module, uint threadId);

		[DllImport("user32.dll", EntryPoint = "UnhookWindowsHookEx", SetLastError = true)]
		public static extern bool UnhookWindowsHookEx(IntPtr hook);
	}
}
