/*
 * Holds the host console's shared output state. Static format strings are built once from a single
 * TerminalFormatter, and display strings are passed through ConsoleUtils.FixDisplayCharacters.
 * Each instance also keeps the host runner, an output buffer, optional settings and fields for the
 * host, service and dotnet runtime state. Static initializers run in declaration order, so
 * Terminal must stay first, and ResetFormat and BoldFormat must stay ahead of the fields that
 * concatenate or alias them.
 */
using System;
using System.Text;

using Codabix.Host.Host;
using Codabix.Host.Service;
using Codabix.Host.Configuration;
using Lorvirix.Platform.Console;

internal sealed partial class
    HostConsole
{
    public static readonly TerminalFormatter Terminal = HelpCatalog.CreateTerminalFormatter();

    public static readonly string ResetFormat = Terminal.Format(
        default(TerminalFormatting)
    );

    private static readonly string BoldFormat = Terminal.Format(
        TerminalFormatting.Bold
    );

    /// <summary>
    /// Emphasis is the very same bold string, so changing BoldFormat changes both.
    /// </summary>
    private static readonly string EmphasisFormat = BoldFormat;

    private static readonly string AccentFormat = Terminal.Format(
        TerminalFormatting.ForegroundRed,
        TerminalFormatting.Bold
    );

    private static readonly string WarningFormat = Terminal.Format(
        TerminalFormatting.ForegroundYellow,
        TerminalFormatting.Bold
    );

    private static readonly string SuccessFormat = Terminal.Format(
        TerminalFormatting.ForegroundGreen,
        TerminalFormatting.Bold
    );

    /// <summary>
    /// Pairs with HideCursorFormat: showing the cursor also switches emphasis on, while hiding it
    /// first resets all formatting.
    /// </summary>
    private static readonly string ShowCursorFormat =
        EmphasisFormat + Terminal.SetCursorVisibility(true);

    private static readonly string HideCursorFormat =
        ResetFormat + Terminal.SetCursorVisibility(false);

    /// <summary>
    /// Emits the accent format, moves the cursor to the line's first column with an ANSI escape,
    /// then resets formatting so text written afterwards is plain.
    /// </summary>
    private static readonly string AccentLineStart =
        AccentFormat + "\u001b[0G" + ResetFormat;

    public static readonly string ProductName =
        "CODABIX";

    public static readonly string DisplayProductName =
        ConsoleUtils.FixDisplayCharacters(ProductName, true, true, true);

    public static readonly string DisplaySubtitle =
        ConsoleUtils.FixDisplayCharacters("→", true, true, true);

    /// <summary>
    /// Uses the same column-reset escape as AccentLineStart, but without any formatting around it.
    /// </summary>
    public static readonly string VersionLine =
        "\u001b[0G" + ProductName;

    public static readonly string DisplayVersionLine =
        ConsoleUtils.FixDisplayCharacters(VersionLine, true, true, true);

    public static readonly string DisplayFooter =
        ConsoleUtils.FixDisplayCharacters("→", true, true, true);

    public static readonly string DisplayPrompt =
        ConsoleUtils.FixDisplayCharacters("→", true, true, true);

    /// <summary>
    /// When loadSettings is false, applicationSettings stays null, so any code reading it must
    /// allow for that.
    /// </summary>
    public HostConsole(bool loadSettings = true)
    {
        hostRunner = new CodabixHostRunner();
        outputBuilder = new StringBuilder();

        if (loadSettings)
            applicationSettings = CodabixApplicationSettings.CreateAndLoadInstance();
    }

    private readonly CodabixApplicationSettings applicationSettings;

    private readonly CodabixHostRunner hostRunner;

    private readonly StringBuilder outputBuilder;

    private string hostDirectory;

    private bool shouldRunProcess;

    private bool shouldRunHttpService;

    private bool insertCurrentOnService;

    private CodabixServiceStatus? serviceStatus;

    private string dotnetExe;

    private Exception error;

    private string installDirectory;

    private CodabixHost host;

    private string dotnetVersion;

    private int? dotnetVersionOrder;

    private bool isDotnetAvailable;
}
