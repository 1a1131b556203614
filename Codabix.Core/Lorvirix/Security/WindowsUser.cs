/*
 * Reports whether the current Windows identity is in the built-in Administrators role; the check
 * runs once and the answer is cached in a static field for the rest of the process.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace Lorvirix.Security
{
	public static class WindowsUser
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private static bool? hasElevatedPrivileges;
		public static bool HasElevatedPrivileges
		{
			get
			{
				// On other platforms this throws on every call, before the cache is consulted.
				if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
					throw new PlatformNotSupportedException();

				if (!hasElevatedPrivileges.HasValue)
				{
					// https://stackoverflow.com/questions/11003759/proper-way-to-check-if-i-ve-got-admin-privileges
					var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
					hasElevatedPrivileges = principal.IsInRole(WindowsBuiltInRole.Administrator);
				}

				return hasElevatedPrivileges.Value;
			}
		}
	}
}
