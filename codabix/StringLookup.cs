using System.Collections.Generic;

/// <summary>
/// The string table of the console program (the obfuscator's encrypted strings of codabix): each id maps to the string its
/// caller needs. The words of HelpCatalog's command sets are the command line of the program:
/// <code>
/// codabix [&lt;command&gt;] [options]        (no command: run)
///   run        --run-as-systemd-service --plugins=&lt;files&gt; --upgrade-database; internal: --run-as-windows-service,
///              Identity=&lt;uid&gt;,&lt;gid&gt;[,&lt;gid&gt;...],&lt;home&gt; (service command lines), --initialize-database
///   install    --no-wait --reinstall (--wait, --replace)      Windows service
///   uninstall                                                Windows service
///   start | stop | restart   --no-wait                      Windows service
///   status                                                   Windows service
///   license    shows the licence code read from mio.dat
///   help [&lt;command&gt;]
/// everywhere: --project-directory=&lt;dir&gt; --instance-name=&lt;name&gt; --help -h; after a command: --debug;
/// before the command: --service-command=&lt;command&gt; (a CodabixWindowsServiceControl command, as the Windows launcher
/// passes it when it starts the program elevated).
/// </code>
/// The name of the licence file is the one of the engine's LicenseManager (mio.dat).
/// </summary>
internal static class StringLookup
{
    private static readonly Dictionary<int, string> strings = new Dictionary<int, string>
    {
        // environment variable that turns off the terminal colours
        [1757913593] = "NO_COLOR",

        // InstanceInfo: systemd unit name codabix[-<instance>].service
        [1757921030] = "codabix",
        [1757921044] = "-",
        [1757921068] = ".service",

        // the licence file (as in the engine's LicenseManager)
        [1757930025] = "mio.dat",

        // command set 1: the top level (commands, global options, the options of run)
        [1757932093] = "run",
        [1757913480] = "--run-as-systemd-service",
        [1757913496] = "--run-as-windows-service",
        [1757913508] = "--plugins",
        [1757913675] = "--help",
        [1757913688] = "-h",
        [1757913681] = "--upgrade-database",
        [1757913721] = "Identity",
        [1757913600] = "install",
        [1757913632] = "--initialize-database",
        [1757913796] = "uninstall",
        [1757913835] = "--instance-name",
        [1757913741] = "start",
        [1757931939] = "--project-directory",
        [1757927658] = "--service-command",
        [1757913757] = "stop",
        [1757913773] = "restart",
        [1757913788] = "status",
        [1757913778] = "license",
        [1757913923] = "help",

        // command set 2: run
        [1757913965] = "--plugins",
        [1757913868] = "--run-as-systemd-service",
        [1757913874] = "--run-as-windows-service",
        [1757913911] = "--upgrade-database",
        [1757914073] = "Identity",
        [1757914095] = "--initialize-database",
        [1757914080] = "--debug",

        // command set 3: install
        [1757914098] = "--no-wait",
        [1757914004] = "--reinstall",
        [1757914037] = "--wait",
        [1757914190] = "--replace",

        // command set 4: start, stop, restart
        [1757914178] = "--no-wait",

        // help entry: run
        [1757935280] = "run",
        [1757914194] = "codabix [run] [options]",
        [1757914127] = "Runs the server in the foreground (the default command).",
        [1757914308] = "Runs the engine and the web server with the licence read from ",
        [1757914249] = " (see codabix license)",
        [1757914284] = ". On start it ",
        [1757914445] = "loads the project settings",
        [1757929314] = ", ",
        [1757914461] = "starts the web server",
        [1757914455] = "starts the engine",
        [1757914469] = "serves the project's web files",
        [1757914484] = "and then runs until Ctrl+C or SIGTERM stops the engine and the web server",
        [1757914379] = ".",
        [1757914396] = "The project directory is --project-directory=<dir>, else the one last selected in the launcher; a directory without a project file gets a new project (project.cbxproj and new databases).",
        [1757914535] = "The web server listens on the project's HTTP port (serverSettings.httpPort in project.cbxproj, 8181 by default) and serves <project>/webfiles at /.",
        [1757914650] = "Without a valid licence the engine logs a LICENSE ERROR and runs in the licence grace period.",
        [1757914760] = "Options:",
        [1757914774] = "Runs as a systemd service (the service's command line has it).",
        [1757914995] = "--plugins=<file>[,<file>...]: the plugin assembly files to load by name.",
        [1757914919] = "Upgrades the project's databases if they were made by an older version (else such a project is refused).",
        [1757915102] = "Identity=<uid>,<gid>[,<gid>...],<home>",
        [1757915112] = "With --run-as-systemd-service, when started as root: the user, groups and home directory the server runs as.",

        // help entry: install
        [1757935453] = "install",
        [1757915025] = "codabix install [--no-wait] [--reinstall]",
        [1757915212] = "Installs the Windows service that runs the project, and starts it.",
        [1757934895] = "Warning:",
        [1757931821] = " ",
        [1757915173] = "for Windows only, run as administrator. The service runs the project of --project-directory=<dir> (else the one last selected) as the instance of --instance-name=<name>, if given.",
        [1757915377] = "Replaces the installed service. ",
        [1757915503] = "the running service is stopped",
        [1757915444] = " and started again with the new command line.",
        [1757915528] = "Does not wait until the service runs.",
        [1757915570] = "--project-directory=<dir>",
        [1757915714] = "The project the service runs; it is written into the service's command line.",

        // help entry: status
        [1757915666] = "status",
        [1757915687] = "Shows the state of the Windows service.",
        [1757915790] = "Prints Starting, Started, Stopping, Stopped or Not installed (Windows only).",

        // help entry: start
        [1757915981] = "start",
        [1757915968] = "codabix start [--no-wait]",
        [1757916008] = "Starts the Windows service.",
        [1757916114] = "Starts the installed Windows service and waits until it runs (Windows only, as administrator).",
        [1757916087] = "Does not wait until the service runs.",

        // help entry: stop
        [1757916361] = "stop",
        [1757916370] = "codabix stop [--no-wait]",
        [1757916413] = "Stops the Windows service.",
        [1757916320] = "Stops the Windows service and waits until it has stopped; with --no-wait it does not wait (Windows only, as administrator).",

        // help entry: uninstall
        [1757916418] = "uninstall",
        [1757916452] = "Stops and removes the Windows service.",
        [1757916627] = "Stops the Windows service, waits until it has stopped and removes it (Windows only, as administrator).",
        [1757916581] = "The project directory and its files are kept.",

        // help entry: help
        [1757933502] = "help",
        [1757916719] = "codabix help [<command>]",
        [1757916725] = "Shows the commands, or the help of one command.",
        [1757916899] = "codabix <command> --help (or -h) shows the help of a command too.",

        // help entry: restart
        [1757935467] = "restart",
        [1757917001] = "codabix restart [--no-wait]",
        [1757917029] = "Stops the Windows service and starts it again.",
        [1757916950] = "Examples:",
        [1757916967] = "codabix restart",
        [1757916985] = "Restarts the service and waits until it runs.",
        [1757917163] = "codabix restart --no-wait",
        [1757917178] = "Stops the service, starts it and returns without waiting until it runs.",
        [1757917101] = "codabix restart --instance-name=line2",
        [1757917095] = "Restarts the service of the named instance line2.",

        // help entry: license
        [1757935473] = "license",
        [1757917277] = "codabix license",
        [1757917288] = "Shows the licence code read from ",
        [1757917306] = ", or that there is none",
        [1757917211] = ". In the examples, ",
        [1757917221] = " stands for the shell prompt.",
        [1757917391] = "codabix license",
        [1757917405] = "Shows the licence code.",
        [1757917426] = "codabix help license",
        [1757917318] = "Shows this help.",
        [1757926566] = "codabix license --help",
        [1757917351] = "Shows this help too.",
        [1757917511] = "codabix license -h",
        [1757917527] = "The same.",
    };

    internal static string de(int id) => strings[id];
}
