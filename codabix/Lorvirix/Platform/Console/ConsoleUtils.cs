using System.Text;

namespace Lorvirix.Platform.Console;

/// <summary>
/// Console helpers.
/// </summary>
public static class ConsoleUtils
{
    /// <summary>
    /// The width of the console window (80 when there is none).
    /// </summary>
    public static int ConsoleWidth => System.Console.IsOutputRedirected ? 80 : System.Console.WindowWidth;

    /// <summary>
    /// The height of the console window (25 when there is none).
    /// </summary>
    public static int ConsoleHeight => System.Console.IsOutputRedirected ? 25 : System.Console.WindowHeight;

    /// <summary>
    /// Replaces the characters the console's output encoding cannot show by ASCII look-alikes; text the encoding can show
    /// is returned as it is.
    /// </summary>
    /// <param name="text">The text.</param>
    /// <param name="arrows">Replace arrows (→ ← ↑ ↓).</param>
    /// <param name="quotes">Replace typographic quotes and dashes.</param>
    /// <param name="symbols">Replace other symbols (… • ©).</param>
    public static string FixDisplayCharacters(string text, bool arrows, bool quotes, bool symbols)
    {
        var encoding = System.Console.OutputEncoding;
        if (encoding.CodePage == Encoding.UTF8.CodePage || encoding.CodePage == Encoding.Unicode.CodePage)
            return text;

        var builder = new StringBuilder(text.Length);
        foreach (var c in text)
        {
            var replacement = c switch
            {
                '→' when arrows => "->",
                '←' when arrows => "<-",
                '↑' when arrows => "^",
                '↓' when arrows => "v",
                '‘' or '’' when quotes => "'",
                '“' or '”' or '„' when quotes => "\"",
                '–' or '—' when quotes => "-",
                '…' when symbols => "...",
                '•' when symbols => "*",
                '©' when symbols => "(c)",
                _ => null,
            };

            if (replacement != null)
                builder.Append(replacement);
            else
                builder.Append(c);
        }

        return builder.ToString();
    }
}
