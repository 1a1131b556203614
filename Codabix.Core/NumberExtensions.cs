/*
 * Extension methods that format numbers with the invariant culture, so that, for example, 1.5
 * keeps a dot as its decimal separator whatever the current thread culture is.
 */
using System.Globalization;

namespace Codabix;

public static class NumberExtensions
{
    public static string ToInvariantString(this byte value) => value.ToString(CultureInfo.InvariantCulture);
    public static string ToInvariantString(this short value) => value.ToString(CultureInfo.InvariantCulture);
    public static string ToInvariantString(this int value) => value.ToString(CultureInfo.InvariantCulture);
    public static string ToInvariantString(this long value) => value.ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// Float and double use the default ToString format, with only the symbols taken from the
    /// invariant culture.
    /// </summary>
    public static string ToInvariantString(this float value) => value.ToString(CultureInfo.InvariantCulture);
    public static string ToInvariantString(this double value) => value.ToString(CultureInfo.InvariantCulture);
}
