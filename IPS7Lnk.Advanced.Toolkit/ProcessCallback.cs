using System;

internal delegate void ProcessCallback(int code, IntPtr wParam, IntPtr lParam);
internal enum PlcFamily
{
	Logo = 0,
	S7200 = 1,
	S7300_400 = 2,
	S71200 = 3,
	S71500 = 4
}
