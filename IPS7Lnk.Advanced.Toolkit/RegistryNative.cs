using System;
using System.Runtime.InteropServices;
using System.Text;

[System.Security.SuppressUnmanagedCodeSecurity]
internal static class RegistryNative
{
	private static class AdvapiNative
	{
		[DllImport("advapi32.dll", EntryPoint = "CloseServiceHandle", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern bool CloseServiceHandle(IntPtr handle);

		[DllImport("advapi32.dll", EntryPoint = "OpenSCManager", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr OpenSCManager(string machineName, string databaseName, uint desiredAccess);

		[DllImport("advapi32.dll", EntryPoint = "OpenService", CharSet = CharSet.Unicode, SetLastError = true)]
		public static extern IntPtr OpenService(IntPtr manager, string serviceName, uint desiredAccess);

		[DllImport("advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
		[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
		public static extern int RegCloseKey(IntPtr key);

		[DllImport("advapi32.dll", EntryPoint = "RegCloseKey", SetLastError = true)]
		[System.Runtime.ConstrainedExecution.ReliabilityContract(System.Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, System.Runtime.ConstrainedExecution.Cer.Success)]
		public static extern int RegCloseKey(SafeNativeHandle key);

		[DllImport("advapi32.dll", EntryPoint = "RegCreateKeyEx", CharSet = CharSet.Unicode, SetLastError = true, BestFitMapping = false)]
		public static extern int RegCreateKeyEx(SafeNativeHandle key, string subKey, int reserved, string className, int options, int desiredAccess, SecurityAttributes securityAttributes, out SafeNativeHandle result, out int disposition);

		[DllImport("advapi32.dll", EntryPoint = "RegDeleteKey", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
		public static extern int RegDeleteKey(SafeNativeHandle key, string subKey);

		[DllImport("advapi32.dll", EntryPoint = "RegDeleteKeyEx", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
		public static extern int RegDeleteKeyEx(SafeNativeHandle key, string subKey, int desiredView, int reserved);

		[DllImport("advapi32.dll", EntryPoint = "RegFlushKey", SetLastError = true)]
		public static extern int RegFlushKey(SafeNativeHandle key);

		[DllImport("advapi32.dll", EntryPoint = "RegOpenKeyEx", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
		public static extern int RegOpenKeyEx(SafeNativeHandle key, string subKey, int options, int desiredAccess, out SafeNativeHandle result);

		[DllImport("advapi32.dll", EntryPoint = "RegQueryInfoKey", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
		public static extern int RegQueryInfoKey(SafeNativeHandle key, [Out] StringBuilder className, int[] classLength, IntPtr reserved, ref int subKeyCount, int[] maxSubKeyLength, int[] maxClassLength, ref int valueCount, int[] maxValueNameLength, int[] maxValueLength, int[] securityDescriptorLength, int[] lastWriteTime);

		[DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
		public static extern int RegQueryValueEx(SafeNativeHandle key, string valueName, int[] reserved, ref int type, [Out] byte[] data, ref int dataSize);

		[DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
		public static extern int RegQueryValueEx(SafeNativeHandle key, string valueName, int[] reserved, ref int type, [Out] char[] data, ref int dataSize);

		[DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
		public static extern int RegQueryValueEx(SafeNativeHandle key, string valueName, int[] reserved, ref int type, ref int data, ref int dataSize);

		[DllImport("advapi32.dll", EntryPoint = "RegQueryValueEx", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
		public static extern int RegQueryValueEx(SafeNativeHandle key, string valueName, int[] reserved, ref int type, ref long data, ref int dataSize);

		[DllImport("advapi32.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
		public static extern int RegSetValueEx(SafeNativeHandle key, string valueName, int reserved, int type, byte[] data, int dataSize);

		[DllImport("advapi32.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
		public static extern int RegSetValueEx(SafeNativeHandle key, string valueName, int reserved, int type, ref int data, int dataSize);

		[DllImport("advapi32.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Unicode, SetLastError = true, BestFitMapping = false)]
		public static extern int RegSetValueEx(SafeNativeHandle key, string valueName, int reserved, int type, ref long data, int dataSize);

		[DllImport("advapi32.dll", EntryPoint = "RegSetValueEx", CharSet = CharSet.Auto, SetLastError = true, BestFitMapping = false)]
		public static extern int RegSetValueEx(SafeNativeHandle key, string valueName, int reserved, int type, string data, int dataSize);
	}
}
