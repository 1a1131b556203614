using Codabix.Common;
using Codabix.Configuration;
using Codabix.Host.Configuration;
using Codabix.NamedInstance;
using Codabix.Security;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Lorvirix;
using static Codabix.Environment.CodabixEnvironment;

namespace Codabix.Host.Utils
{
    /// <summary>
    /// Provides utility methods related to service host.
    /// </summary>
    public static partial class HostUtils
    {
        /// <summary>
        /// Encodes a command line argument.
        /// </summary>
        /// <param name="argument">
        /// The argument to quote.
        /// </param>
        /// <param name="forceQuotes">
        /// Whether quotes should be enforced.
        /// </param>
        /// <returns>
        /// The corresponding service binary path argument.
        /// </returns>
        public static string EncodeCommandLineArgument(string argument, bool forceQuotes = false)
        {
            if (OperatingSystem.IsWindows())
            {
                const char BS = '\\', DQ = '"';
                if (!forceQuotes && argument.Length > 0 && IsPlainArgument(argument))
                {
                    return argument;
                }

                StringBuilder stringBuilder = new(argument.Length);
                stringBuilder.Append(DQ);
                int i = 0;
                while (i < argument.Length)
                {
                    char c = argument[i++];
                    if (c == BS)
                    {
                        int numBackslashes = 1;
                        while (i < argument.Length && argument[i] == BS)
                        {
                            i += 1;
                            numBackslashes += 1;
                        }
                        if (i == argument.Length)
                        {
                            stringBuilder.Append(BS, numBackslashes * 2);
                        }
                        else if (argument[i] == DQ)
                        {
                            stringBuilder.Append(BS, (numBackslashes * 2) + 1);
                            stringBuilder.Append(DQ);
                            i += 1;
                        }
                        else
                        {
                            stringBuilder.Append(BS, numBackslashes);
                        }
                    }
                    else if (c == '"')
                    {
                        stringBuilder.Append(BS);
                        stringBuilder.Append(DQ);
                    }
                    else
                    {
                        stringBuilder.Append(c);
                    }
                }
                stringBuilder.Append(DQ);

                return stringBuilder.ToString();
            }

            StringBuilder builder = new(argument.Length);
            builder.Append('"');
            foreach (char character in argument)
            {
                switch (character)
                {
                    case '"':
                        builder.Append("\\\"");
                        break;
                    case '\\':
                        builder.Append(@"\\");
                        break;
                    default:
                        builder.Append(character);
                        break;
                }
            }
            builder.Append('"');
            return builder.ToString();
        }

        /// <summary>
        /// Decodes a service binary path into a list of command line arguments.
        /// </summary>
        /// <param name="arguments">
        /// The service binary path arguments.
        /// </param>
        /// <returns>
        /// The decoded argument list.
        /// </returns>
        public static IReadOnlyList<string> DecodeCommandLineArguments(string arguments)
        {
            if (OperatingSystem.IsWindows())
            {
                throw new PlatformNotSupportedException();
            }

            List<string> args = new();
            StringBuilder currentBuilder = new();
            bool inQuote = false;
            bool escaped = false;

            foreach (char c in arguments)
            {
                if (escaped)
                {
                    escaped = false;
                    currentBuilder.Append(c);
                }
                else if (c == ' ' && !inQuote)
                {
                    if (currentBuilder.Length > 0)
                    {
                        args.Add(currentBuilder.ToString());
                        currentBuilder.Clear();
                    }
                }
                else if (c == '\\')
                {
                    escaped = true;
                }
                else if (c == '"')
                {
                    if (!inQuote)
                    {
                        inQuote = true;
                    }
                    else
                    {
                        inQuote = false;
                        args.Add(currentBuilder.ToString());
                        currentBuilder.Clear();
                    }
                }
                else
                {
                    currentBuilder.Append(c);
                }
            }

            if (currentBuilder.Length > 0)
            {
                args.Add(currentBuilder.ToString());
            }

            return args;
        }

        /// <summary>
        /// Encodes an argument so that this argument if it would be used as an argument of a bash script
        /// would be interpreted as is.
        /// This method does call <see cref="EncodeCommandLineArgument"/> if called on Windows.
        /// </summary>
        /// <param name="argument">The argument to encode.</param>
        /// <returns>The bash encoded argument.</returns>
        public static string EncodeBashArgument(string argument)
        {
            if (OperatingSystem.IsWindows())
            {
                return EncodeCommandLineArgument(argument);
            }

            StringBuilder builder = new(argument.Length);
            Span<char> hexBuffer = stackalloc char[2];

            builder.Append("'");
            foreach (char character in argument)
            {
                switch (character)
                {
                    case '\'':
                        builder.Append(@"'\''");
                        break;
                    case '\\':
                        builder.Append(character);
                        break;
                    default:
                        if (character < ' ' || character == 127)
                        {
                            byte characterByte = (byte)character;
                            Commons.GetBytesAsHexString(MemoryMarshal.CreateSpan(ref characterByte, 1), hexBuffer);
                            builder.Append(@"\x").Append(hexBuffer);
                        }
                        else
                        {
                            builder.Append(character);
                        }
                        break;
                }
            }
            builder.Append("'");

            return builder.ToString();
        }

        /// <summary>
        /// Gets the service binary path arguments for Codabix.
        /// </summary>
        /// <param name="runWindowsService">
        /// Whether the service is a Windows service.
        /// </param>
        /// <param name="projectDirectory">
        /// The Codabix project directory
        /// to use. Must not be <see langword="null"/>.
        /// </param>
        /// <param name="determineIdentityFromSudoEnvironmentVariables">
        /// Whether to determine identity from sudo's environment variables.
        /// Has only an effect on UNIX systems.
        /// </param>
        /// <returns>
        /// The service binary path arguments.
        /// </returns>
        public static string GetServiceCommandLineArguments(bool runWindowsService, string projectDirectory, bool determineIdentityFromSudoEnvironmentVariables = false)
        {
            string args = EncodeCommandLineArgument(runWindowsService ? "--run-as-windows-service" : "--run-as-systemd-service") +
                    " " + EncodeCommandLineArgument(FormatPrefixedCommandLineArgument(CodabixApplicationSettings.ProjectDirectoryCommandLineArgumentPrefix, projectDirectory), forceQuotes: true);

            if (CodabixNamedInstance.InstanceName != null)
            {
                args += " " + EncodeCommandLineArgument(FormatPrefixedCommandLineArgument(CodabixNamedInstance.InstanceNameCommandLineArgumentPrefix, CodabixNamedInstance.InstanceName));
            }

            if (!OperatingSystem.IsWindows())
            {
                // Determine identity
                int? userID = null, groupID = null;
                if (determineIdentityFromSudoEnvironmentVariables && LibcIdentityManagement.EffectiveUserID == 0)
                {
                    // We are running the app as root, so try to get the user ID and group ID the app has been run with from sudo.
                    // getuid() and friends return 0 when running the app with sudo, but we want to determine the user which has used sudo.
                    string? sudoUserIDString = System.Environment.GetEnvironmentVariable("SUDO_UID"), sudoGroupIDString = System.Environment.GetEnvironmentVariable("SUDO_GID");
                    if (sudoUserIDString is not null)
                    {
                        if (int.TryParse(sudoUserIDString, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
                        {
                            userID = v;
                        }
                    }
                    if (sudoGroupIDString is not null)
                    {
                        if (int.TryParse(sudoGroupIDString, NumberStyles.Integer, CultureInfo.InvariantCulture, out int v))
                        {
                            groupID = v;
                        }
                    }
                }
                if (userID is null || groupID is null)
                {
                    // Fall back to effective IDs
                    userID = LibcIdentityManagement.EffectiveUserID;
                    groupID = LibcIdentityManagement.EffectiveGroupID;
                }

                try
                {
                    args += " " + EncodeCommandLineArgument(FormatPrefixedCommandLineArgument("Identity", string.Join(",", new int[] { userID.Value, groupID.Value }
                        .Concat(LibcIdentityManagement.GetSupplementaryGroupIDs().ToArray()).Select(i => i.ToString(CultureInfo.InvariantCulture))) +
                        "," + System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile, System.Environment.SpecialFolderOption.DoNotVerify)));
                }

                // If errors happen here, the identity is simply not written and so no error occurs.
                catch (Exception ex) when (ex.CanCatch())
                { }
            }

            return args;
        }

        /// <summary>
        /// Migrates all relevant preferences from file system settings to project settings.
        /// Finally, deletes the settings file.
        /// </summary>
        public static void MigrateProjectSettings()
        {
            // Set backwards compatibility; only relevant in development cycles
            try
            {
                if (!File.Exists(CodabixApplicationSettings.FilePath))
                {
                    // Codabix settings location
                    string programDataEmbeddedFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData),
                        "Codabix", "Host", "ApplicationSettings.json");

                    // Codabix security locations
                    string passwordSecurityFilePath = Path.Combine(new FileInfo(programDataEmbeddedFilePath).DirectoryName!, "PasswordSecurity.dat");

                    if (File.Exists(programDataEmbeddedFilePath))
                    {
                        // Load old project
                        string selectedProjectDirectory = CodabixSettingsJData.Load(programDataEmbeddedFilePath).GetValue<string>(nameof(CodabixApplicationSettings.SelectedProjectDirectory), null)!;

                        // Load security settings
                        CodabixPasswordSecurity passwordSecurity;
                        try
                        {
                            using var passwordSecurityStream = File.Open(passwordSecurityFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
                            passwordSecurity = CodabixPasswordSecurity.LoadFromStream(passwordSecurityStream);
                        }
                        catch (FileNotFoundException)
                        {
                            passwordSecurity = new(false);
                        }

                        CodabixProjectSettings projectSettings = new(passwordSecurity)
                        {
                            ProjectName = CodabixProjectSettings.GetDefaultProjectName(selectedProjectDirectory)
                        };

                        projectSettings.Load(programDataEmbeddedFilePath);

                        if (!File.Exists(CodabixProjectSettings.GetProjectSettingsFilePath(selectedProjectDirectory)))
                        {
                            CodabixProjectSettings.SaveToDirectory(selectedProjectDirectory, projectSettings);
                        }

                        // Save settings
                        CodabixApplicationSettings applicationSettings = CodabixApplicationSettings.CreateAndLoadInstance();
                        applicationSettings.SelectedProjectDirectory = selectedProjectDirectory;
                        CodabixApplicationSettings.SaveInstance(applicationSettings);

                        // Delete original file
                        File.Delete(programDataEmbeddedFilePath);
                        File.Delete(passwordSecurityFilePath);
                    }
                }
            }
            catch (Exception ex) when (ex.CanCatch())
            { }
        }

        /// <summary>
        /// Loads or creates new project settings.
        /// Specifies whether existing project settings have been loaded.
        /// </summary>
        /// <param name="projectDirectory">
        /// The project directory.
        /// </param>
        /// <param name="projectSettings">
        /// The resulting project settings.
        /// </param>
        /// <returns>
        /// <see langword="true"/> if existing project settings have been loaded;
        /// <see langword="false"/> if the project settings have been created new.
        /// </returns>
        public static bool LoadOrCreateNewProjectSettings(string projectDirectory, out CodabixProjectSettings projectSettings)
        {
            bool shouldSave = false;
            try
            {
                projectSettings = CodabixProjectSettings.LoadFromDirectory(projectDirectory);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                projectSettings = new CodabixProjectSettings(new CodabixPasswordSecurity(false))
                {
                    ProjectName = CodabixProjectSettings.GetDefaultProjectName(projectDirectory)
                };
                shouldSave = true;
            }
            return !shouldSave;
        }

        /// <summary>
        /// Tries to exclude this app from Windows Error Reporting.
        /// Does nothing when Windows Error Reporting is not available.
        /// </summary>
        public static void TryExcludeAppFromWindowsErrorReporting()
        {
            if (OperatingSystem.IsWindows())
            {
                try
                {
                    int hresultInt = ErrorReportingNative.WerAddExcludedApplication(Path.GetFileName(System.Environment.ProcessPath!), false);
                    if (hresultInt < 0)
                    {
                        Marshal.ThrowExceptionForHR(hresultInt);
                    }
                }
                catch (Exception ex) when (ex.CanCatch())
                { }
            }
        }

        internal static bool IsPlainArgument(string s)
        {
            foreach (char c in s)
            {
                if (char.IsWhiteSpace(c) || c == '"')
                {
                    return false;
                }
            }
            return true;
        }

        private static partial class ErrorReportingNative
        {
            [LibraryImport("winmm.dll", EntryPoint = "timeBeginPeriod")]
            public static partial int TimeBeginPeriod(uint period);

            [LibraryImport("wer.dll", EntryPoint = "WerAddExcludedApplication", StringMarshalling = StringMarshalling.Utf16)]
            internal static partial int WerAddExcludedApplication(string exeName, [MarshalAs(UnmanagedType.Bool)] bool allUsers);
        }
    }
}
