/*
 * Works out a readable operating system name once, in the static constructor, and exposes it
 * together with a server flag and several version checks. On Windows the constructor stores the
 * version, service pack and product type obtained from GetMainWindowsVersion in readonly fields.
 * The formatter then maps these to a product name, a release suffix, an update number and an
 * optional recommended mark. On Linux it reads an os-release file for the pretty-name line.
 * Elsewhere, or when no name maps, it falls back to the runtime's OS description. The version
 * threshold properties and the ARM64 check query the system on each access instead of using the
 * cached fields.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Codabix.Environment;

#nullable enable

public static partial class CodabixOSEnvironment
{
    /// <summary>
    /// Order matters: the fields must be assigned before GetFormattedOSVersion runs, because it
    /// reads the version, the service pack and the server flag. When GetMainWindowsVersion returns
    /// false, mainWindowsVersion stays null and formatting takes the Linux or fallback path.
    /// </summary>
    static CodabixOSEnvironment()
    {
        if (GetMainWindowsVersion(out WindowsVersion windowsVersion))
        {
            // Only major, minor and build are kept; the platform id, CSD string and suite mask are
            // not stored.
            mainWindowsVersion = new System.Version((int)windowsVersion.MajorVersion, (int)windowsVersion.MinorVersion, (int)windowsVersion.BuildNumber);
            // The service pack major number later becomes the update suffix in the formatted name
            // when it is above zero.
            mainWindowsUpdateMajorRevisionNumber = windowsVersion.MajorVersionServicePack;
            // Anything other than a workstation, including a domain controller, counts as a
            // server.
            isMainWindowsVersionServer = windowsVersion.WVersionType != ProductType.VER_NT_WORKSTATION;
        }

        GetFormattedOSVersion(out formattedOSVersion, markRecommendedVersions: true);
    }

    #region [====== OS Version ======]

    /// <summary>
    /// Each of these three checks is true only on Windows builds below the given build number;
    /// every non-Windows system reports false.
    /// </summary>
    public static bool IsLowerThanWindows10Version1607 => OperatingSystem.IsWindows() && !OperatingSystem.IsWindowsVersionAtLeast(10, 0, 14393, 0);

    public static bool IsLowerThanWindows10Version1803 => OperatingSystem.IsWindows() && !OperatingSystem.IsWindowsVersionAtLeast(10, 0, 17134, 0);

    public static bool IsLowerThanWindows10Version1903 => OperatingSystem.IsWindows() && !OperatingSystem.IsWindowsVersionAtLeast(10, 0, 18362, 0);

    public static bool IsWindowsOSArchitectureArm64
    {
        get
        {
            // IsWow64Process2 is only called on build 16299 or later. Earlier Windows builds and
            // every non-Windows system return false.
            if (!OperatingSystem.IsWindowsVersionAtLeast(10, 0, 16299, 0))
            {
                return false;
            }

            // The native machine is compared, not the process machine, so an emulated process on
            // an ARM64 host still reports true. A failed call raises a Win32Exception built from
            // the last error, which SetLastError preserves.
            if (!DllImports.IsWow64Process2((nint)(-1), out _, out ushort machine)) // current-process pseudo-handle
            {
                throw new Win32Exception();
            }

            return (machine == 0xAA64); // IMAGE_FILE_MACHINE_ARM64
        }
    }

    #endregion

    #region [====== OS Installations ======]

    /// <summary>
    /// Cached at startup; false whenever no Windows version was read, which includes Linux.
    /// </summary>
    public static bool IsServerOS => isMainWindowsVersionServer;

    /// <summary>
    /// Computed once in the static constructor with the recommended mark enabled, so it never
    /// changes during the process.
    /// </summary>
    public static string FormattedOSVersion => formattedOSVersion;

    #endregion

    #region [====== Private members ======]

    /// <summary>
    /// Null unless the Windows version was read; GetFormattedOSVersion uses this to choose between
    /// the Windows path and the other paths.
    /// </summary>
    private static readonly Version? mainWindowsVersion;

    private static readonly int mainWindowsUpdateMajorRevisionNumber;

    private static readonly bool isMainWindowsVersionServer;

    private static readonly string formattedOSVersion;

    /// <summary>
    /// Builds the display string from the cached Windows fields, so it must run after they are
    /// assigned. Example: a workstation reporting 10.0.19041 with service pack 0 gets the Windows
    /// 10 name and the 2004 suffix, has no update suffix, gets the recommended sign if requested,
    /// and ends with " (10.0.19041)".
    /// </summary>
    private static void GetFormattedOSVersion(out string formattedVersion, bool markRecommendedVersions)
    {
        if (mainWindowsVersion != null)
        {
            string? productName = null;
            bool isRecommendedWindowsVersion = false;
            int majorVersion = mainWindowsVersion.Major;
            int minorVersion = mainWindowsVersion.Minor;
            int buildNumber = mainWindowsVersion.Build;

            // Workstation and server editions map the same major.minor pairs to different product
            // names. Build numbers refine only version 10.0.
            if (!isMainWindowsVersionServer)
            {
                if (majorVersion == 6 && minorVersion == 0)
                {
                    productName = CodabixStrings.Environment.OSEnvironment.Windows.Vista;
                    isRecommendedWindowsVersion = true;
                }
                else if (majorVersion == 6 && minorVersion == 1)
                {
                    productName = CodabixStrings.Environment.OSEnvironment.Windows._7;
                    isRecommendedWindowsVersion = true;
                }
                else if (majorVersion == 6 && minorVersion == 2)
                {
                    productName = CodabixStrings.Environment.OSEnvironment.Windows._8;
                }
                else if (majorVersion == 6 && minorVersion == 3)
                {
                    productName = CodabixStrings.Environment.OSEnvironment.Windows._8_1;
                }
                else if (majorVersion == 10 && minorVersion == 0)
                {
                    productName = CodabixStrings.Environment.OSEnvironment.Windows._10;

                    // An unlisted build keeps the plain Windows 10 name and is not marked
                    // recommended.
                    if (buildNumber == 14393)
                    {
                        productName += CodabixStrings.Environment.OSEnvironment.Windows.Version1607;
                    }
                    else if (buildNumber == 16299)
                    {
                        productName += CodabixStrings.Environment.OSEnvironment.Windows.Version1709;
                        isRecommendedWindowsVersion = true;
                    }
                    else if (buildNumber == 17134)
                    {
                        productName += CodabixStrings.Environment.OSEnvironment.Windows.Version1803;
                        isRecommendedWindowsVersion = true;
                    }
                    else if (buildNumber == 17763)
                    {
                        productName += CodabixStrings.Environment.OSEnvironment.Windows.Version1809;
                    }
                    else if (buildNumber == 18362)
                    {
                        productName += CodabixStrings.Environment.OSEnvironment.Windows.Version1903;
                        isRecommendedWindowsVersion = true;
                    }
                    else if (buildNumber == 18363)
                    {
                        productName += CodabixStrings.Environment.OSEnvironment.Windows.Version1909;
                        isRecommendedWindowsVersion = true;
                    }
                    else if (buildNumber == 19041)
                    {
                        productName += CodabixStrings.Environment.OSEnvironment.Windows.Version2004;
                        isRecommendedWindowsVersion = true;
                    }
                    else if (buildNumber == 19042)
                    {
                        productName += CodabixStrings.Environment.OSEnvironment.Windows.Version20H2;
                        isRecommendedWindowsVersion = true;
                    }
                    else if (buildNumber == 20348)
                    {
                        productName += CodabixStrings.Environment.OSEnvironment.Windows.VersionLTSC2022;
                    }
                }
            }
            else
            {
                if (majorVersion == 6 && minorVersion == 0)
                {
                    productName = CodabixStrings.Environment.OSEnvironment.WindowsServer.WindowsServer2008;
                    isRecommendedWindowsVersion = true;
                }
                else if (majorVersion == 6 && minorVersion == 1)
                {
                    productName = CodabixStrings.Environment.OSEnvironment.WindowsServer.WindowsServer2008R2;
                    isRecommendedWindowsVersion = true;
                }
                else if (majorVersion == 6 && minorVersion == 2)
                {
                    productName = CodabixStrings.Environment.OSEnvironment.WindowsServer.WindowsServer2012;
                }
                else if (majorVersion == 6 && minorVersion == 3)
                {
                    productName = CodabixStrings.Environment.OSEnvironment.WindowsServer.WindowsServer2012R2;
                }
                else if (majorVersion == 10 && minorVersion == 0)
                {
                    // Server builds below 22000 are named Server 2016 plus a release suffix;
                    // builds of 22000 and above are named Server 2022.
                    if (buildNumber < 22000)
                    {
                        productName = CodabixStrings.Environment.OSEnvironment.WindowsServer.WindowsServer2016;

                        if (buildNumber == 10240)
                        {
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version1507;
                        }
                        else if (buildNumber == 10586)
                        {
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version1511;
                            isRecommendedWindowsVersion = true;
                        }
                        else if (buildNumber == 14393)
                        {
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version1607;
                        }
                        else if (buildNumber == 15063)
                        {
                            isRecommendedWindowsVersion = true;
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version1703;
                        }
                        else if (buildNumber == 16299)
                        {
                            isRecommendedWindowsVersion = true;
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version1709;
                        }
                        else if (buildNumber == 17134)
                        {
                            isRecommendedWindowsVersion = true;
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version1803;
                        }
                        else if (buildNumber == 17763)
                        {
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version1809;
                        }
                        else if (buildNumber == 18362)
                        {
                            isRecommendedWindowsVersion = true;
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version1903;
                        }
                        else if (buildNumber == 18363)
                        {
                            isRecommendedWindowsVersion = true;
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version1909;
                        }
                        else if (buildNumber == 19041)
                        {
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version2004;
                            isRecommendedWindowsVersion = true;
                        }
                        else if (buildNumber == 19042)
                        {
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version20H2;
                        }
                        else if (buildNumber == 19043)
                        {
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version21H1;
                            isRecommendedWindowsVersion = true;
                        }
                        else if (buildNumber == 19044)
                        {
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version21H2;
                        }
                        else if (buildNumber == 19045)
                        {
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version22H2;
                        }
                    }
                    else
                    {
                        productName = CodabixStrings.Environment.OSEnvironment.WindowsServer.WindowsServer2022;

                        if (buildNumber == 22000)
                        {
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version21H2;
                        }
                        else if (buildNumber == 22621)
                        {
                            productName += CodabixStrings.Environment.OSEnvironment.WindowsServer.Version22H2;
                        }
                    }
                }
            }

            // A version that maps to no product name, such as an unlisted major.minor pair, falls
            // through to the runtime description below.
            if (productName != null)
            {
                if (mainWindowsUpdateMajorRevisionNumber > 0)
                {
                    productName += CodabixStrings.Environment.OSEnvironment.Windows.UpdateSeparator + mainWindowsUpdateMajorRevisionNumber.ToInvariantString();
                }

                // The recommended sign needs both the caller's request and a matching version
                // entry.
                if (markRecommendedVersions && isRecommendedWindowsVersion)
                {
                    productName += CodabixStrings.Environment.OSEnvironment.Windows.RecommendedVersionSign;
                }

                // Example: a workstation reporting 6.1 build 7601 with service pack 1 yields the
                // Windows 7 name, the update separator and "1", the recommended sign, then "
                // (6.1.7601)".
                formattedVersion = productName + $" ({majorVersion.ToInvariantString()}.{minorVersion.ToInvariantString()}.{buildNumber.ToInvariantString()})";
                return;
            }
        }
        else if (OperatingSystem.IsLinux())
        {
            // Reached only when no Windows version was read. The runtime description is kept in
            // parentheses next to the pretty name.
            if (GetFormattedOSVersion(out string? linuxPrettyName))
            {
                formattedVersion = linuxPrettyName + $" ({RuntimeInformation.OSDescription})";
                return;
            }
        }

        // Fallback for systems other than Windows and Linux, for Linux when no os-release file
        // could be read, and for Windows versions that map to no name.
        formattedVersion = RuntimeInformation.OSDescription;
    }

    /// <summary>
    /// Tries the UsrLib path first, then the Etc path, and reads the first that exists. A read
    /// error on one path moves on to the next. A readable file without the pretty-name line still
    /// succeeds with the unknown-OS string, so false means no file could be read or parsing threw.
    /// </summary>
    private static bool GetFormattedOSVersion([NotNullWhen(true)] out string? linuxPrettyName)
    {
        linuxPrettyName = null;

        string? osReleaseFileContent = null;

        foreach (string osReleaseFilePath in new[] { CodabixStrings.Environment.OSEnvironment.Linux.UsrLibOSReleaseFilePath, CodabixStrings.Environment.OSEnvironment.Linux.EtcOSReleaseFilePath })
        {
            try
            {
                if (File.Exists(osReleaseFilePath))
                {
                    osReleaseFileContent = File.ReadAllText(osReleaseFilePath, Encoding.UTF8);
                    // The first existing file wins even when the second also exists.
                    break;
                }
            }
            catch
            {
            }
        }

        if (osReleaseFileContent != null)
        {
            try
            {
                // Line endings are normalized before splitting, so a CRLF file leaves no carriage
                // return at the end of the value. The first line starting with the key constant is
                // used.
                if (osReleaseFileContent.Replace("\r\n", "\n").Split('\n').Where(static line => line.StartsWith(CodabixStrings.Environment.OSEnvironment.Linux.PrettyName, StringComparison.Ordinal)).FirstOrDefault() is { } keyValuePair)
                {
                    // Cutting off the key constant's length leaves the raw value, which the
                    // decoder unquotes and unescapes.
                    linuxPrettyName = DecodeFormattedOSVersionPart(keyValuePair[CodabixStrings.Environment.OSEnvironment.Linux.PrettyName.Length..]);
                }
                else
                {
                    linuxPrettyName = CodabixStrings.Environment.OSEnvironment.UnknownOperatingSystem;
                }

                return true;
            }
            catch
            {
            }
        }

        return false;
    }

    /// <summary>
    /// Trims the value, strips one pair of matching outer quotes of either quotation constant, and
    /// then turns backslash escapes into the plain characters. Quotes are removed only when the
    /// same constant opens and closes the value.
    /// </summary>
    internal static string DecodeFormattedOSVersionPart(string value)
    {
        value = value.Trim();

        // A shorter value cannot hold a pair of quotes, and the slice on a one-character value
        // would fail.
        if (value.Length >= 2)
        {
            if ((value.StartsWith(CodabixStrings.Common.QuotationMark, StringComparison.Ordinal) && value.EndsWith(CodabixStrings.Common.QuotationMark, StringComparison.Ordinal))
                || (value.StartsWith(CodabixStrings.Common.CurlyQuotationMark, StringComparison.Ordinal) && value.EndsWith(CodabixStrings.Common.CurlyQuotationMark, StringComparison.Ordinal)))
            {
                value = value[1..^1];
            }
        }

        // The escapes are replaced one after another, the double backslash first, so each later
        // replacement sees the output of the earlier ones.
        value = value.Replace(@"\\", @"\")
            .Replace(@"\""", CodabixStrings.Common.QuotationMark)
            .Replace(@"\'", CodabixStrings.Common.CurlyQuotationMark)
            .Replace(@"\$", "$")
            .Replace(@"\`", "`");

        return value;
    }

    #endregion

    /// <summary>
    /// Native entry points. SetLastError keeps the Win32 error code so a failure can be turned into
    /// a Win32Exception.
    /// </summary>
    private static class DllImports
    {
        [DllImport("ntdll.dll", EntryPoint = "RtlGetVersion", CharSet = CharSet.Unicode, ExactSpelling = true, SetLastError = true)]
        public static extern int RtlGetVersion(nint versionInformation);

        [DllImport("kernel32.dll", EntryPoint = "IsWow64Process2", ExactSpelling = true, SetLastError = true)]
        public static extern bool IsWow64Process2(nint processHandle, out ushort processMachine, out ushort nativeMachine);
    }

    /// <summary>
    /// Field order and sizes follow the native extended version-information structure, so a pointer
    /// to it can be passed to RtlGetVersion. The fixed 128-character buffer keeps the struct
    /// inline, and DwOSVersionInfoSize must hold the struct size before the native call.
    /// </summary>
    private unsafe struct WindowsVersion
    {
        public int DwOSVersionInfoSize;
        public uint MajorVersion;
        public uint MinorVersion;
        public uint BuildNumber;
        public uint PlatformId;
        public fixed char SzCSDVersion[128];
        public ushort MajorVersionServicePack;
        public ushort MinorVersionServicePack;
        public SuiteMask WSuiteMask;
        public ProductType WVersionType;
        public byte WReserved;
    }

    /// <summary>
    /// One bit per suite in the native suite-mask field; the values are stored in the struct but
    /// not examined.
    /// </summary>
    private enum SuiteMask : ushort
    {
        VER_SUITE_SMALLBUSINESS = 0x00000001,
        VER_SUITE_ENTERPRISE = 0x00000002,
        VER_SUITE_BACKOFFICE = 0x00000004,
        VER_SUITE_COMMUNICATIONS = 0x00000008,
        VER_SUITE_TERMINAL = 0x00000010,
        VER_SUITE_SMALLBUSINESS_RESTRICTED = 0x00000020,
        VER_SUITE_EMBEDDEDNT = 0x00000040,
        VER_SUITE_DATACENTER = 0x00000080,
        VER_SUITE_SINGLEUSERTS = 0x00000100,
        VER_SUITE_PERSONAL = 0x00000200,
        VER_SUITE_BLADE = 0x00000400,
        VER_SUITE_EMBEDDED_RESTRICTED = 0x00000800,
        VER_SUITE_SECURITY_APPLIANCE = 0x00001000,
        VER_SUITE_STORAGE_SERVER = 0x00002000,
        VER_SUITE_COMPUTE_SERVER = 0x00004000,
        VER_SUITE_WH_SERVER = 0x00008000,
    }

    /// <summary>
    /// Values of the native product-type byte; only the workstation value is compared, in the
    /// static constructor.
    /// </summary>
    private enum ProductType : byte
    {
        VER_NT_WORKSTATION = 0x00000001,
        VER_NT_DOMAIN_CONTROLLER = 0x00000002,
        VER_NT_SERVER = 0x00000003,
    }
}
