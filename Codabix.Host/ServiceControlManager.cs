#nullable disable
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;

/// <summary>
/// The Windows service control manager (advapi32): <see cref="OpenService(string, bool)"/> opens the service (read-only to query
/// its configuration), <see cref="CreateService(string, ServiceConfiguration)"/> creates it (own process, automatic start, LocalSystem).
/// </summary>
[SupportedOSPlatform("windows")]
internal static unsafe class ServiceControlManager
{
    /// <summary>
    /// Opens a service.
    /// </summary>
    public static Service OpenService(string serviceName, bool readOnly)
    {
        var manager = OpenManager(readOnly ? ScManagerConnect : ScManagerConnect | ScManagerCreateService);
        try
        {
            var handle = OpenServiceW(manager, serviceName, readOnly ? ServiceQueryConfig : ServiceAllAccess);
            if (handle == IntPtr.Zero)
                throw new Win32Exception();
            return new Service(handle);
        }
        finally
        {
            CloseServiceHandle(manager);
        }
    }

    /// <summary>
    /// Creates a service with the display name and image path of <paramref name="configuration"/>.
    /// </summary>
    public static Service CreateService(string serviceName, ServiceConfiguration configuration)
    {
        var manager = OpenManager(ScManagerConnect | ScManagerCreateService);
        try
        {
            var handle = CreateServiceW(manager, serviceName, configuration.DisplayName, ServiceAllAccess, ServiceWin32OwnProcess,
                ServiceAutoStart, ServiceErrorNormal, configuration.BinaryPath, null, IntPtr.Zero, null, null, null);
            if (handle == IntPtr.Zero)
                throw new Win32Exception();
            return new Service(handle);
        }
        finally
        {
            CloseServiceHandle(manager);
        }
    }

    private static IntPtr OpenManager(uint access)
    {
        var manager = OpenSCManagerW(null, null, access);
        if (manager == IntPtr.Zero)
            throw new Win32Exception();
        return manager;
    }

    /// <summary>
    /// A service configuration: display name and image path (binary path with its arguments).
    /// </summary>
    internal sealed class ServiceConfiguration
    {
        public string DisplayName;
        public string BinaryPath;

        public void SetDisplayName(string displayName) => DisplayName = displayName;

        public void SetBinaryPath(string binaryPath) => BinaryPath = binaryPath;

        public string GetBinaryPath() => BinaryPath;
    }

    /// <summary>
    /// An open service.
    /// </summary>
    internal sealed class Service : IDisposable
    {
        private IntPtr handle;

        public Service(IntPtr handle) => this.handle = handle;

        /// <summary>Changes display name and image path.</summary>
        public void ChangeConfiguration(ServiceConfiguration configuration)
        {
            if (!ChangeServiceConfigW(handle, ServiceNoChange, ServiceNoChange, ServiceNoChange, configuration.BinaryPath, null, IntPtr.Zero, null, null, null, configuration.DisplayName))
                throw new Win32Exception();
        }

        /// <summary>Sets the description.</summary>
        public void SetDescription(string description)
        {
            fixed (char* text = description)
            {
                var info = (IntPtr)text;
                ChangeConfig2(ServiceConfigDescription, &info);
            }
        }

        /// <summary>Restarts the service this many milliseconds after it failed.</summary>
        public void SetRestartOnFailure(int restartDelayMilliseconds)
        {
            var actions = stackalloc ScAction[3];
            for (var i = 0; i < 3; i++)
                actions[i] = new ScAction { Type = ScActionRestart, Delay = (uint)restartDelayMilliseconds };

            var info = new ServiceFailureActions { ResetPeriod = 24 * 60 * 60, ActionCount = 3, Actions = actions };
            ChangeConfig2(ServiceConfigFailureActions, &info);
        }

        /// <summary>Whether the failure actions also apply when the service stops with an error exit code.</summary>
        public void SetFailureActionsOnNonCrashFailures(bool failureActionsOnNonCrashFailures)
        {
            var info = failureActionsOnNonCrashFailures ? 1 : 0;
            ChangeConfig2(ServiceConfigFailureActionsFlag, &info);
        }

        /// <summary>Whether the automatic start is delayed.</summary>
        public void SetDelayedAutoStart(bool delayedAutoStart)
        {
            var info = delayedAutoStart ? 1 : 0;
            ChangeConfig2(ServiceConfigDelayedAutoStartInfo, &info);
        }

        /// <summary>Marks the service for deletion.</summary>
        public void Delete()
        {
            if (!DeleteService(handle))
                throw new Win32Exception();
        }

        /// <summary>Queries the configuration.</summary>
        public ServiceConfiguration QueryConfiguration()
        {
            QueryServiceConfigW(handle, IntPtr.Zero, 0, out var needed);
            var buffer = Marshal.AllocHGlobal(needed);
            try
            {
                if (!QueryServiceConfigW(handle, buffer, needed, out _))
                    throw new Win32Exception();

                var config = (QueryServiceConfig*)buffer;
                return new ServiceConfiguration
                {
                    DisplayName = Marshal.PtrToStringUni(config->DisplayName),
                    BinaryPath = Marshal.PtrToStringUni(config->BinaryPathName),
                };
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private void ChangeConfig2(uint infoLevel, void* info)
        {
            if (!ChangeServiceConfig2W(handle, infoLevel, (IntPtr)info))
                throw new Win32Exception();
        }

        public void Dispose()
        {
            if (handle != IntPtr.Zero)
            {
                CloseServiceHandle(handle);
                handle = IntPtr.Zero;
            }
        }
    }

    #region Native
    internal const uint ScManagerConnect = 0x0001;
    private const uint ScManagerCreateService = 0x0002;
    internal const uint ServiceQueryConfig = 0x0001;
    private const uint ServiceAllAccess = 0xF01FF;
    private const uint ServiceWin32OwnProcess = 0x10;
    private const uint ServiceAutoStart = 2;
    private const uint ServiceErrorNormal = 1;
    private const uint ServiceNoChange = 0xFFFFFFFF;
    private const uint ServiceConfigDescription = 1;
    private const uint ServiceConfigFailureActions = 2;
    private const uint ServiceConfigDelayedAutoStartInfo = 3;
    private const uint ServiceConfigFailureActionsFlag = 4;
    private const int ScActionRestart = 1;

    [StructLayout(LayoutKind.Sequential)]
    private struct ScAction
    {
        public int Type;
        public uint Delay;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct ServiceFailureActions
    {
        public uint ResetPeriod;
        public IntPtr RebootMessage;
        public IntPtr Command;
        public uint ActionCount;
        public ScAction* Actions;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct QueryServiceConfig
    {
        public uint ServiceType;
        public uint StartType;
        public uint ErrorControl;
        public IntPtr BinaryPathName;
        public IntPtr LoadOrderGroup;
        public uint TagId;
        public IntPtr Dependencies;
        public IntPtr ServiceStartName;
        public IntPtr DisplayName;
    }

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern IntPtr OpenSCManagerW(string machineName, string databaseName, uint desiredAccess);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern IntPtr OpenServiceW(IntPtr serviceManager, string serviceName, uint desiredAccess);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr CreateServiceW(IntPtr serviceManager, string serviceName, string displayName, uint desiredAccess, uint serviceType,
        uint startType, uint errorControl, string binaryPathName, string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool ChangeServiceConfigW(IntPtr service, uint serviceType, uint startType, uint errorControl, string binaryPathName,
        string loadOrderGroup, IntPtr tagId, string dependencies, string serviceStartName, string password, string displayName);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool ChangeServiceConfig2W(IntPtr service, uint infoLevel, IntPtr info);

    [DllImport("advapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool QueryServiceConfigW(IntPtr service, IntPtr buffer, int bufferSize, out int bytesNeeded);

    [DllImport("advapi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool DeleteService(IntPtr service);

    [DllImport("advapi32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    internal static extern bool CloseServiceHandle(IntPtr handle);
    #endregion
}

/// <summary>
/// Service control manager queries.
/// </summary>
[SupportedOSPlatform("windows")]
internal static class ServiceQuery
{
    /// <summary>
    /// Whether the service is installed.
    /// </summary>
    public static bool IsInstalled(string serviceName)
    {
        var manager = ServiceControlManager.OpenSCManagerW(null, null, ServiceControlManager.ScManagerConnect);
        if (manager == IntPtr.Zero)
            return false;

        try
        {
            var service = ServiceControlManager.OpenServiceW(manager, serviceName, ServiceControlManager.ServiceQueryConfig);
            if (service == IntPtr.Zero)
                return false;

            ServiceControlManager.CloseServiceHandle(service);
            return true;
        }
        finally
        {
            ServiceControlManager.CloseServiceHandle(manager);
        }
    }
}
