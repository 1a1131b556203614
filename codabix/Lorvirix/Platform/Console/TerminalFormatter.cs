using System.Linq;

namespace Lorvirix.Platform.Console;

/// <summary>
/// Makes the ANSI escape sequences for terminal formats; a disabled formatter makes empty strings.
/// </summary>
public sealed class TerminalFormatter
{
    public TerminalFormatter(bool enabled)
    {
        Enabled = enabled;
    }

    /// <summary>
    /// Whether the formatter writes escape sequences.
    /// </summary>
    public bool Enabled { get; }

    /// <summary>
    /// The escape sequence that sets the given formats (<see cref="TerminalFormatting.Reset"/> first resets all).
    /// </summary>
    public string Format(params TerminalFormatting[] formatting)
        => Enabled ? "\u001b[" + string.Join(";", formatting.Select(f => ((int)f).ToString(System.Globalization.CultureInfo.InvariantCulture))) + "m" : string.Empty;

    /// <summary>
    /// The escape sequence that shows or hides the cursor.
    /// </summary>
    public string SetCursorVisibility(bool visible)
        => Enabled ? (visible ? "\u001b[?25h" : "\u001b[?25l") : string.Empty;
}
