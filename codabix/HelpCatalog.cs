/*
 * Builds the console help text once per process in a static constructor. It creates option lists
 * for global words and for the run, install, service-control and basic commands, plus a dictionary
 * of help entries keyed by lookup strings. Each entry holds a syntax, a summary, an optional
 * description and optional parameter groups. The terminal formatters for standard output and error
 * are created first, and colour codes from GetFormatter() are built into some text during
 * initialization, so those strings stay fixed. GetStatusNames separately turns a license status
 * bit set into one name per set bit.
 */
using System;
using System.Collections.Generic;
using Codabix;
using Lorvirix.Licensing;
using Lorvirix.Platform.Console;

internal static partial class HelpCatalog
{
    private static readonly IReadOnlyList<(string, bool, bool)> _globalWords;

    private static readonly IReadOnlyList<(string, bool, bool)> _runOptions;

    private static readonly IReadOnlyList<(string, bool, bool)> _installOptions;

    private static readonly IReadOnlyList<(string, bool, bool)> _serviceControlOptions;

    private static readonly IReadOnlyList<(string, bool, bool)> _basicOptions;

    private static readonly object _lock;

    private static readonly Dictionary<string, HelpEntry> _helpEntries;

    private static bool _documentationEnabled;

    private static readonly TerminalFormatter _stdOutFormatter;

    private static readonly TerminalFormatter _stdErrFormatter;

    private static bool _forceExitRequested;

    static HelpCatalog()
    {
        _lock = new object();

        // Any value of the variable, even an empty one, turns formatting off, because only null
        // counts as unset. Otherwise each stream is formatted only when it is not redirected, so
        // output piped to a file is plain text.
        bool noFormatting = Environment.GetEnvironmentVariable(StringLookup.de(1757913593)) != null;
        _stdOutFormatter = new TerminalFormatter(noFormatting ? false : !System.Console.IsOutputRedirected);
        _stdErrFormatter = new TerminalFormatter(noFormatting ? false : !System.Console.IsErrorRedirected);

        // Each tuple holds a lookup string and two flags, and in every list here both flags are
        // equal. Several keys recur across lists. The run, install, service-control and basic
        // lists all start with 1757913675 and 1757913688 and end with 1757913835 and 1757931939.
        _globalWords = new (string, bool, bool)[]
        {
            (StringLookup.de(1757932093), true, true),
            (StringLookup.de(1757913480), false, false),
            (StringLookup.de(1757913496), false, false),
            (StringLookup.de(1757913508), false, false),
            (StringLookup.de(1757913675), false, false),
            (StringLookup.de(1757913688), false, false),
            (StringLookup.de(1757913681), false, false),
            (StringLookup.de(1757913721), false, false),
            (StringLookup.de(1757913600), true, true),
            (StringLookup.de(1757913632), false, false),
            (StringLookup.de(1757913796), true, true),
            (StringLookup.de(1757913835), true, true),
            (StringLookup.de(1757913741), true, true),
            (StringLookup.de(1757931939), true, true),
            (StringLookup.de(1757927658), false, false),
            (StringLookup.de(1757913757), true, true),
            (StringLookup.de(1757913773), true, true),
            (StringLookup.de(1757913788), true, true),
            (StringLookup.de(1757913778), true, true),
            (StringLookup.de(1757913923), true, true),
        };

        // Keys 1757913868, 1757913965 and 1757913911 reappear as parameter names in the first help
        // entry below.
        _runOptions = new (string, bool, bool)[]
        {
            (StringLookup.de(1757913675), false, false),
            (StringLookup.de(1757913688), false, false),
            (StringLookup.de(1757913965), false, false),
            (StringLookup.de(1757913868), false, false),
            (StringLookup.de(1757913874), false, false),
            (StringLookup.de(1757913911), false, false),
            (StringLookup.de(1757914073), false, false),
            (StringLookup.de(1757914095), false, false),
            (StringLookup.de(1757914080), false, false),
            (StringLookup.de(1757913835), true, true),
            (StringLookup.de(1757931939), true, true),
        };

        // Keys 1757914004 and 1757914098 reappear as parameter names in the second help entry.
        _installOptions = new (string, bool, bool)[]
        {
            (StringLookup.de(1757913675), false, false),
            (StringLookup.de(1757913688), false, false),
            (StringLookup.de(1757914098), false, false),
            (StringLookup.de(1757914004), false, false),
            (StringLookup.de(1757914037), false, false),
            (StringLookup.de(1757914190), false, false),
            (StringLookup.de(1757914080), false, false),
            (StringLookup.de(1757913835), true, true),
            (StringLookup.de(1757931939), true, true),
        };

        // Key 1757914178 reappears as the only parameter of the fourth help entry.
        _serviceControlOptions = new (string, bool, bool)[]
        {
            (StringLookup.de(1757913675), false, false),
            (StringLookup.de(1757913688), false, false),
            (StringLookup.de(1757914178), false, false),
            (StringLookup.de(1757914080), false, false),
            (StringLookup.de(1757913835), true, true),
            (StringLookup.de(1757931939), true, true),
        };

        _basicOptions = new (string, bool, bool)[]
        {
            (StringLookup.de(1757913675), false, false),
            (StringLookup.de(1757913688), false, false),
            (StringLookup.de(1757914080), false, false),
            (StringLookup.de(1757913835), true, true),
            (StringLookup.de(1757931939), true, true),
        };

        // The dictionary is built in a local and assigned to _helpEntries only at the end. Add
        // throws on a duplicate key, which here would fail the whole type initializer.
        var entries = new Dictionary<string, HelpEntry>();

        // HelpEntry is a struct, so Add stores a copy. Each block resets entry to default before
        // reuse, so fields such as ParameterGroups set for one entry do not carry into the next.
        var entry = default(HelpEntry);
        entry.SetSyntax(StringLookup.de(1757914194));
        entry.SetSummary(StringLookup.de(1757914127));
        // The fragments are joined in order with only the explicit newlines between them, so any
        // other spacing comes from the fragments themselves.
        entry.SetDescription(
            StringLookup.de(1757914308) + StringLookup.de(1757930025) + StringLookup.de(1757914249) + StringLookup.de(1757914284)
            + StringLookup.de(1757914445) + StringLookup.de(1757929314)
            + StringLookup.de(1757914461) + StringLookup.de(1757929314)
            + StringLookup.de(1757914455) + StringLookup.de(1757929314)
            + StringLookup.de(1757914469) + StringLookup.de(1757929314)
            + StringLookup.de(1757914484) + StringLookup.de(1757914379)
            + Environment.NewLine + Environment.NewLine
            + StringLookup.de(1757914396) + Environment.NewLine
            + StringLookup.de(1757914535) + Environment.NewLine
            + StringLookup.de(1757914650));
        entry.ParameterGroups = new List<(string, List<(string, string)>)>
        {
            (StringLookup.de(1757914760), new List<(string, string)>
            {
                (StringLookup.de(1757913868), StringLookup.de(1757914774)),
                (StringLookup.de(1757913965), StringLookup.de(1757914995)),
                (StringLookup.de(1757913911), StringLookup.de(1757914919)),
                (StringLookup.de(1757915102), StringLookup.de(1757915112)),
            }),
        };
        entries.Add(StringLookup.de(1757935280), entry);

        entry = default(HelpEntry);
        entry.SetSyntax(StringLookup.de(1757915025));
        entry.SetSummary(StringLookup.de(1757915212));
        // The yellow and reset codes come from GetFormatter() once, while the catalog is built,
        // and stay in this text for the life of the process.
        entry.SetDescription(
            GetFormatter().Format(TerminalFormatting.ForegroundYellow) + StringLookup.de(1757934895)
            + GetFormatter().Format(TerminalFormatting.Reset) + StringLookup.de(1757931821)
            + StringLookup.de(1757915173));
        entry.ParameterGroups = new List<(string, List<(string, string)>)>
        {
            (StringLookup.de(1757914760), new List<(string, string)>
            {
                (StringLookup.de(1757914004),
                    StringLookup.de(1757915377)
                    + GetFormatter().Format(TerminalFormatting.ForegroundYellow) + StringLookup.de(1757934895)
                    + GetFormatter().Format(TerminalFormatting.Reset) + StringLookup.de(1757931821)
                    + StringLookup.de(1757915503) + StringLookup.de(1757915444)),
                (StringLookup.de(1757914098), StringLookup.de(1757915528)),
                (StringLookup.de(1757915570), StringLookup.de(1757915714)),
            }),
        };
        entries.Add(StringLookup.de(1757935453), entry);

        entry = default(HelpEntry);
        // This entry has an empty syntax and no parameter groups.
        entry.SetSyntax(string.Empty);
        entry.SetSummary(StringLookup.de(1757915687));
        entry.SetDescription(StringLookup.de(1757915790));
        entries.Add(StringLookup.de(1757915666), entry);

        entry = default(HelpEntry);
        entry.SetSyntax(StringLookup.de(1757915968));
        entry.SetSummary(StringLookup.de(1757916008));
        entry.SetDescription(StringLookup.de(1757916114));
        entry.ParameterGroups = new List<(string, List<(string, string)>)>
        {
            (StringLookup.de(1757914760), new List<(string, string)>
            {
                (StringLookup.de(1757914178), StringLookup.de(1757916087)),
            }),
        };
        entries.Add(StringLookup.de(1757915981), entry);

        entry = default(HelpEntry);
        entry.SetSyntax(StringLookup.de(1757916370));
        entry.SetSummary(StringLookup.de(1757916413));
        entry.SetDescription(StringLookup.de(1757916320));
        entries.Add(StringLookup.de(1757916361), entry);

        entry = default(HelpEntry);
        entry.SetSyntax(string.Empty);
        entry.SetSummary(StringLookup.de(1757916452));
        entry.SetDescription(StringLookup.de(1757916627) + Environment.NewLine + StringLookup.de(1757916581));
        entries.Add(StringLookup.de(1757916418), entry);

        entry = default(HelpEntry);
        entry.SetSyntax(StringLookup.de(1757916719));
        entry.SetSummary(StringLookup.de(1757916725));
        entry.SetDescription(StringLookup.de(1757916899));
        entries.Add(StringLookup.de(1757933502), entry);

        // There is no SetDescription call, so the description stays as default(HelpEntry) leaves
        // it.
        entry = default(HelpEntry);
        entry.SetSyntax(StringLookup.de(1757917001));
        entry.SetSummary(StringLookup.de(1757917029));
        entry.ParameterGroups = new List<(string, List<(string, string)>)>
        {
            (StringLookup.de(1757916950), new List<(string, string)>
            {
                (StringLookup.de(1757916967), StringLookup.de(1757916985)),
                (StringLookup.de(1757917163), StringLookup.de(1757917178)),
                (StringLookup.de(1757917101), StringLookup.de(1757917095)),
            }),
        };
        entries.Add(StringLookup.de(1757935467), entry);

        entry = default(HelpEntry);
        entry.SetSyntax(StringLookup.de(1757917277));
        // HostConsole.DisplayPrompt is read once here, so a later change to the prompt does not
        // show in this summary.
        entry.SetSummary(
            $"{StringLookup.de(1757917288)}{StringLookup.de(1757930025)}{StringLookup.de(1757917306)}{StringLookup.de(1757917211)}{HostConsole.DisplayPrompt}{StringLookup.de(1757917221)}");
        entry.ParameterGroups = new List<(string, List<(string, string)>)>
        {
            (StringLookup.de(1757916950), new List<(string, string)>
            {
                (StringLookup.de(1757917391), StringLookup.de(1757917405)),
                (StringLookup.de(1757917426), StringLookup.de(1757917318)),
                (StringLookup.de(1757926566), StringLookup.de(1757917351)),
                (StringLookup.de(1757917511), StringLookup.de(1757917527)),
            }),
        };
        entries.Add(StringLookup.de(1757935473), entry);

        _helpEntries = entries;
    }

    /// <summary>
    /// Yields names in ascending bit order. A status of 0 yields nothing, even if the enum names a
    /// zero value. For example, 5 has bits 0 and 2 set, which gives the names for flags 1 and 4, or
    /// their numbers if they are unnamed. As an iterator, it runs only when enumerated.
    /// </summary>
    private static IEnumerable<string> GetStatusNames(LicenseStatus status)
    {
        int value = (int)status;

        for (int bit = 0; bit < 32; bit++)
        {
            // At bit 31 this is int.MinValue. The masked comparison still works because it
            // compares whole bit patterns.
            int flag = 1 << bit;

            if ((value & flag) == flag)
            {
                // Only single-bit values are looked up, so a combined enum member never appears. A
                // bit with no member falls back to its invariant number.
                yield return Enum.GetName<LicenseStatus>((LicenseStatus)flag) ?? flag.ToInvariantString();
            }
        }
    }

    private partial struct HelpEntry
    {
        private string _syntax;

        private string _summary;

        private string _description;

        /// <summary>
        /// Each group is a heading string with a list of string pairs. The first item of each pair
        /// reuses an option key from the lists above.
        /// </summary>
        private List<(string, List<(string, string)>)> _parameterGroups;
    }
}
