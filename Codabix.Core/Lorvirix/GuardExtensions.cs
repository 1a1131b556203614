using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

namespace Lorvirix;

/// <summary>
/// Extension form of <see cref="Guard"/>: checks the value it is called on and returns it.
/// </summary>
public static class GuardExtensions
{
    /// <summary>
    /// Checks a value to ensure it is not <see langword="null"/> (see <see cref="Guard.DenyNull"/>) and returns it.
    /// </summary>
    [DebuggerStepThrough]
    public static T DenyNull<T>([NotNull] this T? value, [CallerArgumentExpression(nameof(value))] string valueName = "", bool recursive = false)
    {
        Guard.DenyNull(value, valueName, recursive);
        return value;
    }

    /// <summary>
    /// Checks a string to ensure it is not <see langword="null"/> or <see cref="string.Empty"/> (see <see cref="Guard.DenyNullOrEmpty"/>) and returns it.
    /// </summary>
    [DebuggerStepThrough]
    public static string DenyNullOrEmpty([NotNull] this string? value, [CallerArgumentExpression(nameof(value))] string valueName = "")
    {
        Guard.DenyNullOrEmpty(value, valueName);
        return value;
    }

    /// <summary>
    /// Checks a value to ensure it is in the specified range including the edges (see <see cref="Guard.DenyOutOfRange{T}"/>) and returns it.
    /// </summary>
    public static T DenyOutOfRange<T>(this T value, T minValue, T maxValue, [CallerArgumentExpression(nameof(value))] string valueName = "")
        where T : IComparable<T>
    {
        Guard.DenyOutOfRange(value, valueName, minValue, maxValue);
        return value;
    }
}
