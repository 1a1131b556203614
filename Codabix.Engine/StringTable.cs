using System.Collections.Generic;

/// <summary>
/// The engine's string table (the obfuscator's encrypted strings): each id maps to the string its caller needs
/// (SQL statements, JSON keys, operation names, route sub-paths, messages). The entries are kept per area in the
/// partial files StringTable.*.cs; an id that several areas use is defined once.
/// </summary>
internal static partial class StringTable
{
    private static readonly Dictionary<int, string> strings2 = new Dictionary<int, string>();

    static StringTable()
    {
        foreach (var part in new[] { DatabaseStrings, NodeStrings, EngineStrings, HttpStrings, ConfigurationStrings })
        {
            foreach (var (id, text) in part)
            {
                strings2.Add(id, text);
            }
        }
    }

    internal static string GetString2(int id) => strings2[id];
}
