using System;
using System.Runtime.InteropServices;

internal static partial class Native
{
	internal static partial class User32Native
	{
		[DllImport("user32.dll", CharSet = CharSet.Unicode, ExactSpelling = true, EntryPoint = "MessageBoxW")]
		public static extern of MessageBoxW(IntPtr owner, string text, string caption, V type);
	}
}
