/*
 * Relaunches an executable through the Windows shell with the runas verb so that it runs elevated,
 * waits for it to exit, and reports a zero exit code as success; the params overload forwards to
 * the enumerable one.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Lorvirix.ProductModel;

namespace Lorvirix.Security
{
	public static class UserAccountControl
	{
		public static bool Start(string executablePath, params string[] arguments)
		{
			return Start(executablePath, arguments.StaticCast<IEnumerable<string>>());
		}

		public static bool Start(string executablePath, IEnumerable<string> arguments)
		{
			// https://stackoverflow.com/questions/1195478/how-to-make-a-c-sharp-program-to-self-elevate

			if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				throw new PlatformNotSupportedException();

			// Dots at both ends of the path are trimmed, and when TrimToNull yields null the path
			// falls back to Application.Path and then to this process's main module; the shell
			// must be used for the runas verb to apply.
			var startInfo = new ProcessStartInfo()
			{
				FileName = executablePath.Trim('.').TrimToNull() ?? Application.Path ?? Process.GetCurrentProcess().MainModule.FileName,
				WorkingDirectory = Environment.CurrentDirectory,
				UseShellExecute = true,
				Verb = "runas"
			};
			foreach (var argument in arguments)
				startInfo.ArgumentList.Add(argument);

			try
			{
				using var process = Process.Start(startInfo);
				process.WaitForExit();
				return (process.ExitCode == 0);
			}
			catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
			{
				// Only this one Win32 error code becomes a false result; any other Win32Exception
				// propagates to the caller.
				return false;
			}
		}
	}
}
