/*
 * Named, fixed list of actions. The name must start with a letter or underscore followed by
 * letters, digits or underscores; "cycle_2" passes, "2cycle" throws ArgumentException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Text.RegularExpressions;

internal sealed partial class NamePattern
{
    private readonly string m_name;
    private readonly IReadOnlyList<ActionBase> m_actions;

    public NamePattern(string name, IEnumerable<ActionBase> actions)
    {
        if (!IdentifierPattern.IsMatch(name))
        {
            throw new ArgumentException("The name is not a valid identifier.");
        }

        this.m_name = name;
        // Copies the actions into an immutable array.
        this.m_actions = ImmutableArray<ActionBase>.Empty.AddRange(actions);
    }

    internal static readonly Regex IdentifierPattern = new Regex(@"^[A-Za-z_][A-Za-z0-9_]*$", RegexOptions.Compiled);
}
