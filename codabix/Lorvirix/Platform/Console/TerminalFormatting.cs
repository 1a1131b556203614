namespace Lorvirix.Platform.Console;

/// <summary>
/// A terminal text format: the value is its SGR (select graphic rendition) code.
/// </summary>
public enum TerminalFormatting
{
    Reset = 0,
    Bold = 1,
    ForegroundRed = 31,
    ForegroundGreen = 32,
    ForegroundYellow = 33,
}
