namespace Codabix;

#nullable enable

/// <summary>
/// String constants used by the environment helpers and the enumerable extensions.
/// </summary>
internal static class CodabixStrings
{
    internal static class Common
    {
        internal const string QuotationMark = "\"";

        internal const string CurlyQuotationMark = "'";
    }

    internal static class Environment
    {
        /// <summary>
        /// Separates the prefix name from the value in a prefixed command line argument ("--project-directory=DIR").
        /// </summary>
        internal const string PrefixedArgumentSeparator = "=";

        internal static class OSEnvironment
        {
            internal const string UnknownOperatingSystem = "Linux";

            internal static class Windows
            {
                internal const string Vista = "Windows Vista";
                internal const string _7 = "Windows 7";
                internal const string _8 = "Windows 8";
                internal const string _8_1 = "Windows 8.1";
                internal const string _10 = "Windows 10";

                internal const string Version1607 = " Version 1607";
                internal const string Version1709 = " Version 1709";
                internal const string Version1803 = " Version 1803";
                internal const string Version1809 = " Version 1809";
                internal const string Version1903 = " Version 1903";
                internal const string Version1909 = " Version 1909";
                internal const string Version2004 = " Version 2004";
                internal const string Version20H2 = " Version 20H2";
                internal const string VersionLTSC2022 = " LTSC 2022";

                /// <summary>
                /// Precedes the service pack number.
                /// </summary>
                internal const string UpdateSeparator = " SP";

                /// <summary>
                /// Appended to versions that are recommended.
                /// </summary>
                internal const string RecommendedVersionSign = " (recommended)";
            }

            internal static class WindowsServer
            {
                internal const string WindowsServer2008 = "Windows Server 2008";
                internal const string WindowsServer2008R2 = "Windows Server 2008 R2";
                internal const string WindowsServer2012 = "Windows Server 2012";
                internal const string WindowsServer2012R2 = "Windows Server 2012 R2";
                internal const string WindowsServer2016 = "Windows Server 2016";
                internal const string WindowsServer2022 = "Windows Server 2022";

                internal const string Version1507 = " Version 1507";
                internal const string Version1511 = " Version 1511";
                internal const string Version1607 = " Version 1607";
                internal const string Version1703 = " Version 1703";
                internal const string Version1709 = " Version 1709";
                internal const string Version1803 = " Version 1803";
                internal const string Version1809 = " Version 1809";
                internal const string Version1903 = " Version 1903";
                internal const string Version1909 = " Version 1909";
                internal const string Version2004 = " Version 2004";
                internal const string Version20H2 = " Version 20H2";
                internal const string Version21H1 = " Version 21H1";
                internal const string Version21H2 = " Version 21H2";
                internal const string Version22H2 = " Version 22H2";
            }

            internal static class Linux
            {
                internal const string UsrLibOSReleaseFilePath = "/usr/lib/os-release";
                internal const string EtcOSReleaseFilePath = "/etc/os-release";
                internal const string PrettyName = "PRETTY_NAME=";
            }
        }
    }

    internal static class Extensions
    {
        internal static class Enumerables
        {
            // Parameter names for Guard / ArgumentOutOfRangeException.
            internal const string AdditionalElementsMustNotBeNull = "elements";
            internal const string SourceMustNotBeNullAtLeast = "source";
            internal const string NumberOfElementsMustNotBeNegativeAtLeast = "numberOfElements";
        }
    }
}
