using System;
using System.Runtime.InteropServices;

[System.Security.SuppressUnmanagedCodeSecurity]
internal static class ShellNative
{
	private static class ShellFolderNative
	{
		[DllImport("shell32.dll", EntryPoint = "SHGetKnownFolderPath", CharSet = CharSet.Unicode)]
		public static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid folderId, uint flags, IntPtr token, out string path);
	}
}
