using System;
using System.Runtime.InteropServices;

[System.Security.SuppressUnmanagedCodeSecurity]
internal static class UnixLibraryNative
{
	internal static class DlNative
	{
		[DllImport("libdl", CallingConvention = CallingConvention.Cdecl, EntryPoint = "dlerror")]
		public static extern IntPtr dlerror();

		[DllImport("libdl", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl, EntryPoint = "dlopen")]
		public static extern IntPtr dlopen(string fileName, int flags);
	}
}
