using System.Collections.Generic;

/// <summary>
/// The string table of the host library (the obfuscator's encrypted strings of Codabix.Host): each id maps to the string its
/// caller needs. <see cref="gm"/> and <see cref="GetString"/> read the same table.
/// <para>
/// The service control commands are the names <see cref="Codabix.Host.Service.Windows.CodabixWindowsServiceControl.Execute"/>
/// takes (the "...NoWait" ones are its public constants); the console program (codabix) passes the same names. The image path
/// of the service is <c>"&lt;exe&gt;" --run-as-windows-service "--project-directory=&lt;dir&gt;"</c> (see
/// <see cref="Codabix.Host.Utils.HostUtils.GetServiceCommandLineArguments"/>), which GetServiceProjectDirectory reads back.
/// </para>
/// </summary>
internal static class StringLookup
{
    private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
    {
        // CodabixHostRunner.ScheduleAction
        [1584816745] = "The runner does not accept actions after its last action.",

        // CodabixWindowsService: service name "Codabix" or "Codabix_<instance>", display name "Codabix (<instance>)"
        [1584817237] = "Codabix",
        [1584817223] = "_",
        [1584816701] = " (",
        [1584816692] = ")",
        [1584816684] = "Runs the Codabix",
        [1584816849] = " engine and web server.",
        [1584816836] = "The service could not be started: ",
        [1584816793] = "The service could not be stopped: ",
        [1584816810] = "The service did not stop within 60 seconds; the process is abandoned.",

        // CodabixWindowsServiceControl.Execute commands
        [1584816996] = "InstallService",
        [1584816911] = "InstallServiceNoWait",
        [1584816948] = "ReinstallService",
        [1584817117] = "ReinstallServiceNoWait",
        [1584817144] = "UninstallService",
        [1584817121] = "StartService",
        [1584817046] = "StartServiceNoWait",
        [1584817085] = "StopService",
        [1584817059] = "StopServiceNoWait",
        [1584819275] = "RestartService",
        [1584819326] = "RestartServiceNoWait",

        // service image path: quote, separator, project directory argument
        [1584819227] = "\"",
        [1584817312] = " ",
        [1584817251] = "--project-directory",

        // HttpSysWebServer: application id of the HTTP.sys SSL certificate bindings
        [1584819902] = "534666cf-b85a-4235-9ebb-acb1be4fb7f1",
    };

    internal static string gm(int id) => strings[id];

    internal static string GetString(int id) => strings[id];
}
