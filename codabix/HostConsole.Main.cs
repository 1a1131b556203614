using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Codabix;
using Codabix.Common;
using Codabix.Configuration;
using Codabix.Engine;
using Codabix.Environment;
using Codabix.Host.Configuration;
using Codabix.Host.Host;
using Codabix.Host.Service;
using Codabix.Host.Service.Windows;
using Codabix.Host.Utils;
using Lorvirix;
using static HelpCatalog;

internal sealed partial class HostConsole
{
    /// <summary>
    /// The program: checks the command line (see <see cref="HelpCatalog"/>), then runs the server in the foreground (as the
    /// Windows service's startup action does), runs as the Windows service, or controls it.
    /// </summary>
    public static int Main(string[] args) => Run(args, CancellationToken.None);

    /// <summary>
    /// The program with its arguments; <paramref name="stopRequested"/> stops the server as Ctrl+C and SIGTERM do.
    /// </summary>
    internal static int Run(string[] args, CancellationToken stopRequested)
    {
        var commandLine = Parse(args, out var parseError);
        if (commandLine == null)
        {
            WriteError(parseError!);
            return 2;
        }

        if (commandLine.HelpRequested || commandLine.Command == ConsoleCommand.Help)
        {
            WriteHelp(commandLine.HelpRequested ? (commandLine.CommandGiven ? commandLine.CommandWord : null) : commandLine.Argument);
            return 0;
        }

        try
        {
            if (commandLine.Value(ServiceCommandOption) is { } serviceCommand)
            {
                if (!OperatingSystem.IsWindows())
                    throw new PlatformNotSupportedException("The Windows service commands are for Windows only.");

                CodabixWindowsServiceControl.Execute(serviceCommand);
                return 0;
            }

            switch (commandLine.Command)
            {
                case ConsoleCommand.Run when commandLine.Has(RunAsWindowsServiceOption):
                    if (!OperatingSystem.IsWindows())
                        throw new PlatformNotSupportedException("The Windows service runs on Windows only.");

                    CodabixWindowsService.RunService();
                    return 0;

                case ConsoleCommand.Run:
                    if (commandLine.Has(RunAsSystemdServiceOption))
                        DropPrivileges(commandLine.Value(IdentityOption));

                    return new HostConsole().RunServer(commandLine, stopRequested);

                case ConsoleCommand.License:
                    CodabixEngine.InitializeLicense();
                    var (licenseCode, isStored) = CodabixEngine.LicenseCodeValue;
                    Console.WriteLine(string.IsNullOrEmpty(licenseCode) ? "No licence code." : $"Licence code: {licenseCode}{(isStored ? " (stored)" : string.Empty)}");
                    return 0;

                default:
                    return new HostConsole().ControlService(commandLine);
            }
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            WriteError(commandLine.Has(DebugOption) ? ex.ToString() : ex.Message);
            return 1;
        }
    }

    /// <summary>
    /// Runs the host until Ctrl+C or SIGTERM: licence, project (a directory without a project file gets a new project and
    /// new databases), bindings, web server, engine; then stops the engine and the web server.
    /// </summary>
    private int RunServer(CommandLine commandLine, CancellationToken stopToken)
    {
        CodabixEngine.InitializeLicense();

        // the project directory of these arguments (CodabixApplicationSettings reads the process's command line once)
        applicationSettings.SelectedProjectDirectory = commandLine.Value(ProjectDirectoryOption) ?? applicationSettings.SelectedProjectDirectory;
        applicationSettings.Validate();
        hostDirectory = Path.GetFullPath(applicationSettings.EffectiveProjectDirectory);
        Directory.CreateDirectory(hostDirectory);

        var isNewProject = !File.Exists(CodabixProjectSettings.GetProjectSettingsFilePath(hostDirectory));
        if (isNewProject)
        {
            HostUtils.LoadOrCreateNewProjectSettings(hostDirectory, out var newProjectSettings);
            CodabixProjectSettings.SaveToDirectory(hostDirectory, newProjectSettings);
        }

        CodabixProjectSettings.InitializeSingletonProjectSettings(hostDirectory);
        var projectSettings = CodabixProjectSettings.Instance;

        // a project without its SQLite database yet (e.g. its first start failed) gets new databases, as a new project does
        var initializeDatabase = isNewProject || commandLine.Has(InitializeDatabaseOption)
            || (projectSettings.DatabaseMode == CodabixDatabaseMode.LocalSqlite && !File.Exists(Database.GetSQLiteFilename(DatabaseKind.Main, hostDirectory)));

        var bindings = new List<(CodabixHttpBinding Binding, bool Required)>();
        bindings.AddRange(CodabixHost.GetDefaultHttpServerBindings(projectSettings.HttpPort, projectSettings.HttpBindingSettings.UseLocalPort));
        bindings.AddRange(projectSettings.HttpBindingSettings.HttpBindings.Select(binding => (binding, false)));

        Console.WriteLine($"{EmphasisFormat}{DisplayProductName}{ResetFormat} {typeof(CodabixEngine).Assembly.GetName().Version}");
        Console.WriteLine((isNewProject ? "New project: " : "Project: ") + hostDirectory);

        host = new CodabixHost();
        hostRunner.Start();
        try
        {
            hostRunner.ScheduleAction(() =>
            {
                var bindingErrors = host.StartWebServer(bindings);
                try
                {
                    host.StartEngine(initializeDatabase, commandLine.Has(UpgradeDatabaseOption), bindingErrors,
                        action => hostRunner.ScheduleAction(action, false, true), WriteLog, null);
                }
                catch
                {
                    host.StopWebServer();
                    throw;
                }
            }).GetAwaiter().GetResult();
        }
        catch
        {
            hostRunner.ScheduleAction(null, true);
            hostRunner.Join();
            throw;
        }

        Console.WriteLine($"{SuccessFormat}Running{ResetFormat} at {CodabixHost.GetLocalHostUrl(projectSettings.HttpPort ?? 80)} (Ctrl+C stops)");

        using (var stopRequested = new ManualResetEventSlim())
        {
            void OnSignal(PosixSignalContext context)
            {
                // The first signal stops the host; after that a signal ends the process at once.
                context.Cancel = true;
                stopRequested.Set();
            }

            using (PosixSignalRegistration.Create(PosixSignal.SIGINT, OnSignal))
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, OnSignal))
            using (stopToken.Register(stopRequested.Set))
                stopRequested.Wait();
        }

        Console.WriteLine("Stopping...");
        hostRunner.ScheduleAction(() =>
        {
            host.StopEngine(WriteLog, null);
            host.StopWebServer();
        }, true).GetAwaiter().GetResult();
        hostRunner.Join();
        host = null;

        return 0;
    }

    private static void WriteLog(string message, CodabixRuntimeLogCategory category)
    {
        var format = category switch
        {
            CodabixRuntimeLogCategory.Error or CodabixRuntimeLogCategory.Critical => AccentFormat,
            CodabixRuntimeLogCategory.Warning => WarningFormat,
            _ => string.Empty,
        };

        Console.WriteLine($"{format}{category}{ResetFormat}: {message}");
    }

    /// <summary>
    /// Under systemd, started as root: runs as the user of Identity=&lt;uid&gt;,&lt;gid&gt;[,&lt;gid&gt;...],&lt;home&gt; (as the service
    /// setup writes it, see HostUtils.GetServiceCommandLineArguments).
    /// </summary>
    private static void DropPrivileges(string? identity)
    {
        if (identity == null || OperatingSystem.IsWindows() || LibcIdentityManagement.EffectiveUserID != 0)
            return;

        var parts = identity.Split(',');
        var ids = parts[..^1].Select(part => int.Parse(part, NumberStyles.Integer, CultureInfo.InvariantCulture)).ToArray();

        LibcIdentityManagement.SetSupplementaryGroupIDs(ids.AsSpan(2));
        LibcIdentityManagement.GroupID = ids[1];
        LibcIdentityManagement.UserID = ids[0];
        System.Environment.SetEnvironmentVariable("HOME", parts[^1]);
    }

    /// <summary>
    /// The service commands: they control the Windows service through <see cref="CodabixWindowsServiceControl"/>.
    /// </summary>
    private int ControlService(CommandLine commandLine)
    {
        if (!OperatingSystem.IsWindows())
        {
            WriteError($"\"codabix {commandLine.CommandWord}\" controls the Windows service: it is for Windows only.");
            return 1;
        }

        if (commandLine.Command == ConsoleCommand.Status)
        {
            serviceStatus = CodabixWindowsServiceControl.Status;
            Console.WriteLine(serviceStatus switch
            {
                CodabixServiceStatus.Starting => "Starting",
                CodabixServiceStatus.Started => "Started",
                CodabixServiceStatus.Stopping => "Stopping",
                CodabixServiceStatus.Stopped => "Stopped",
                _ => "Not installed",
            });
            return 0;
        }

        // The command names of CodabixWindowsServiceControl.Execute ("...NoWait" does not wait for the service).
        var noWait = commandLine.Has(NoWaitOption) ? "NoWait" : string.Empty;
        string command;
        if (commandLine.Command == ConsoleCommand.Install)
        {
            applicationSettings.Validate();
            var projectDirectory = Path.GetFullPath(applicationSettings.EffectiveProjectDirectory);
            var reinstall = commandLine.Has(ReinstallOption) || commandLine.Has(ReplaceOption);
            command = CodabixEnvironment.FormatPrefixedCommandLineArgument((reinstall ? "ReinstallService" : "InstallService") + noWait,
                HostUtils.GetServiceCommandLineArguments(true, projectDirectory));
        }
        else
        {
            command = commandLine.Command switch
            {
                ConsoleCommand.Uninstall => "UninstallService",
                ConsoleCommand.Start => "StartService" + noWait,
                ConsoleCommand.Stop => "StopService" + noWait,
                _ => "RestartService" + noWait,
            };
        }

        CodabixWindowsServiceControl.Execute(command);
        serviceStatus = CodabixWindowsServiceControl.Status;
        return 0;
    }
}
