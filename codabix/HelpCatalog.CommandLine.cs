using System;
using System.Collections.Generic;
using System.Linq;
using Lorvirix.Platform.Console;

/// <summary>
/// The command line of the program, checked against the command sets: a set holds (word, listed in the overview, takes a
/// value or the words after it). An argument matches a word if it is the word or "word=value". Set 1 is the top level
/// (the commands, the global options and the options of run, the command when none is given); after a command its own
/// set applies. The help entries are keyed by the command words.
/// </summary>
internal static partial class HelpCatalog
{
    internal enum ConsoleCommand
    {
        Run,
        Install,
        Uninstall,
        Start,
        Stop,
        Restart,
        Status,
        License,
        Help,
    }

    /// <summary>
    /// A checked command line.
    /// </summary>
    internal sealed class CommandLine
    {
        public ConsoleCommand Command;
        public string CommandWord;
        public bool CommandGiven;
        public string? Argument;
        public bool HelpRequested;
        public string[] Arguments = Array.Empty<string>();

        /// <summary>Whether the option is given.</summary>
        public bool Has(string word) => Arguments.Any(a => Matches(a, word));

        /// <summary>The value of "word=value", if given.</summary>
        public string? Value(string word) => Codabix.Environment.CodabixEnvironment.GetPrefixedCommandLineArgumentValue(Arguments, word);
    }

    public static readonly string HelpOption = StringLookup.de(1757913675);
    public static readonly string ProjectDirectoryOption = StringLookup.de(1757931939);
    public static readonly string InstanceNameOption = StringLookup.de(1757913835);
    public static readonly string RunAsSystemdServiceOption = StringLookup.de(1757913868);
    public static readonly string RunAsWindowsServiceOption = StringLookup.de(1757913874);
    public static readonly string UpgradeDatabaseOption = StringLookup.de(1757913911);
    public static readonly string InitializeDatabaseOption = StringLookup.de(1757914095);
    public static readonly string IdentityOption = StringLookup.de(1757914073);
    public static readonly string DebugOption = StringLookup.de(1757914080);
    public static readonly string NoWaitOption = StringLookup.de(1757914098);
    public static readonly string ReinstallOption = StringLookup.de(1757914004);
    public static readonly string ReplaceOption = StringLookup.de(1757914190);
    public static readonly string ServiceCommandOption = StringLookup.de(1757927658);

    // built on use: the command sets are made by the static constructor, after the field initializers
    private static Dictionary<string, (ConsoleCommand Command, IReadOnlyList<(string, bool, bool)> Words)> GetCommands() => new()
    {
        [StringLookup.de(1757932093)] = (ConsoleCommand.Run, _runOptions),
        [StringLookup.de(1757913600)] = (ConsoleCommand.Install, _installOptions),
        [StringLookup.de(1757913796)] = (ConsoleCommand.Uninstall, _basicOptions),
        [StringLookup.de(1757913741)] = (ConsoleCommand.Start, _serviceControlOptions),
        [StringLookup.de(1757913757)] = (ConsoleCommand.Stop, _serviceControlOptions),
        [StringLookup.de(1757913773)] = (ConsoleCommand.Restart, _serviceControlOptions),
        [StringLookup.de(1757913788)] = (ConsoleCommand.Status, _basicOptions),
        [StringLookup.de(1757913778)] = (ConsoleCommand.License, _basicOptions),
        [StringLookup.de(1757913923)] = (ConsoleCommand.Help, _basicOptions),
    };

    internal static TerminalFormatter CreateTerminalFormatter() => new TerminalFormatter(_stdOutFormatter.Enabled);

    private static TerminalFormatter GetFormatter() => _stdOutFormatter;

    private static bool Matches(string argument, string word)
        => argument == word || argument.StartsWith(word + "=", StringComparison.Ordinal);

    /// <summary>
    /// Checks the command line.
    /// </summary>
    /// <returns><see langword="null"/> if it is refused; <paramref name="error"/> says why.</returns>
    public static CommandLine? Parse(string[] args, out string? error)
    {
        error = null;
        var commands = GetCommands();
        var commandIndex = Array.FindIndex(args, a => commands.ContainsKey(a));
        var commandWord = commandIndex >= 0 ? args[commandIndex] : StringLookup.de(1757932093);
        var (command, words) = commands[commandWord];
        var result = new CommandLine { Command = command, CommandWord = commandWord, CommandGiven = commandIndex >= 0, Arguments = args };

        for (var i = 0; i < args.Length; i++)
        {
            if (i == commandIndex)
                continue;

            var set = i < commandIndex || commandIndex < 0 ? _globalWords : words;
            if (set.Any(w => Matches(args[i], w.Item1)))
            {
                result.HelpRequested |= args[i] == HelpOption || args[i] == StringLookup.de(1757913688);
                continue;
            }

            // help takes the command it explains
            if (command == ConsoleCommand.Help && i > commandIndex && result.Argument == null && _helpEntries.ContainsKey(args[i]))
            {
                result.Argument = args[i];
                continue;
            }

            error = $"Unknown {(args[i].StartsWith('-') ? "option" : "command")} \"{args[i]}\"{(commandIndex >= 0 && i > commandIndex ? " for " + commandWord : string.Empty)}. See \"codabix help\".";
            return null;
        }

        return result;
    }

    /// <summary>
    /// Writes the overview of the commands, or the help of one command.
    /// </summary>
    public static void WriteHelp(string? commandWord)
    {
        var f = GetFormatter();
        var bold = f.Format(TerminalFormatting.Bold);
        var reset = f.Format(TerminalFormatting.Reset);
        var output = System.Console.Out;

        if (commandWord == null || !_helpEntries.TryGetValue(commandWord, out var entry))
        {
            output.WriteLine($"{bold}{HostConsole.DisplayProductName}{reset}");
            output.WriteLine();
            output.WriteLine($"Usage: codabix [<command>] [options]");
            output.WriteLine();
            output.WriteLine("Commands:");
            foreach (var (word, _, _) in _globalWords.Where(w => w.Item2 && !w.Item1.StartsWith('-')))
                output.WriteLine($"  {bold}{word,-10}{reset}  {_helpEntries[word].Summary}");
            output.WriteLine();
            output.WriteLine("Options of every command:");
            output.WriteLine($"  {bold}{ProjectDirectoryOption}=<dir>{reset}");
            output.WriteLine("      The project directory (default: the one last selected in the launcher).");
            output.WriteLine($"  {bold}{InstanceNameOption}=<name>{reset}");
            output.WriteLine("      A named instance ([A-Za-z0-9_-]): its own application settings, service and event log source.");
            output.WriteLine($"  {bold}{StringLookup.de(1757913688)}, {HelpOption}{reset}");
            output.WriteLine("      Shows the help of the command.");
            output.WriteLine();
            output.WriteLine("\"codabix help <command>\" shows the options of a command.");
            return;
        }

        output.WriteLine($"Usage: {bold}{(entry.Syntax.Length > 0 ? entry.Syntax : "codabix " + commandWord)}{reset}");
        output.WriteLine();
        output.WriteLine(entry.Summary);
        if (!string.IsNullOrEmpty(entry.Description))
        {
            output.WriteLine();
            output.WriteLine(entry.Description);
        }

        foreach (var (title, parameters) in entry.ParameterGroups ?? new List<(string, List<(string, string)>)>())
        {
            output.WriteLine();
            output.WriteLine(title);
            foreach (var (name, text) in parameters)
            {
                // examples are command lines: shown after the prompt
                var shownName = name.StartsWith("codabix", StringComparison.Ordinal) ? HostConsole.DisplayPrompt + " " + name : name;
                output.WriteLine($"  {bold}{shownName}{reset}");
                output.WriteLine($"      {text}");
            }
        }
    }

    /// <summary>
    /// Writes an error message to the standard error.
    /// </summary>
    public static void WriteError(string message)
    {
        var red = _stdErrFormatter.Format(TerminalFormatting.ForegroundRed, TerminalFormatting.Bold);
        var reset = _stdErrFormatter.Format(TerminalFormatting.Reset);
        System.Console.Error.WriteLine($"{red}Error:{reset} {message}");
    }

    private partial struct HelpEntry
    {
        public string Syntax => _syntax ?? string.Empty;

        public string Summary => _summary ?? string.Empty;

        public string Description => _description ?? string.Empty;

        public List<(string, List<(string, string)>)> ParameterGroups
        {
            get => _parameterGroups;
            set => _parameterGroups = value;
        }

        public void SetSyntax(string syntax) => _syntax = syntax;

        public void SetSummary(string summary) => _summary = summary;

        public void SetDescription(string description) => _description = description;
    }
}
