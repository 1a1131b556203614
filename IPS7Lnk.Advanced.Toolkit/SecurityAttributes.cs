using System;
using System.Runtime.InteropServices;
using System.Security.Principal;

[StructLayout(LayoutKind.Sequential)]
internal sealed class SecurityAttributes
{
	public int Length;

	public IntPtr SecurityDescriptor;

	public int InheritHandle;
}
