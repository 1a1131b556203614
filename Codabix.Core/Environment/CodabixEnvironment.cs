/*
 * Holds the command line arguments the program works with, excluding the executable path, and
 * parses or builds arguments of the form prefix, separator, value. The argument array is built
 * lazily from the process on first read, unless the setter has already replaced it. Getter and
 * setter lock the same SyncRoot, so the cached array is read and replaced consistently across
 * threads.
 */
using System;
using System.Linq;
using Lorvirix;

namespace Codabix.Environment;

#nullable enable

public static partial class CodabixEnvironment
{
    #region [====== Command line arguments ======]

    public static string[] ProcessedCommandLineArguments
    {
        get
        {
            lock (SyncRoot)
            {
                if (processedCommandLineArguments == null)
                {
                    processedCommandLineArguments = System.Environment.GetCommandLineArgs().Skip(1).ToArray();
                }

                return processedCommandLineArguments;
            }
        }

        set
        {
            Guard.DenyNull(value);

            lock (SyncRoot)
            {
                processedCommandLineArguments = value;
            }
        }
    }

    public static string? GetPrefixedCommandLineArgumentValue(string[] arguments, string prefixName)
    {
        foreach (string argument in arguments)
        {
            // The first matching argument wins; later arguments with the same prefix are ignored.
            // No match returns null.
            if (GetPrefixedCommandLineArgumentValue(argument, prefixName) is { } value)
            {
                return value;
            }
        }

        return null;
    }

    public static string? GetPrefixedCommandLineArgumentValue(string argument, string prefixName)
    {
        // The prefix match is ordinal and case-sensitive and must be followed directly by the
        // separator.
        if (argument.StartsWith(string.Concat(prefixName, CodabixStrings.Environment.PrefixedArgumentSeparator), StringComparison.Ordinal))
        {
            // Skips the prefix and one separator character. With a one-character separator, prefix
            // "log" and argument "log" plus separator plus "debug" yield "debug".
            return argument[(prefixName.Length + 1)..];
        }

        return null;
    }

    public static string FormatPrefixedCommandLineArgument(string prefixName, string value) => prefixName + CodabixStrings.Environment.PrefixedArgumentSeparator + value;

    #endregion

    #region [====== Private members ======]

    private static string[]? processedCommandLineArguments;

    private static readonly object SyncRoot = new();

    #endregion
}
