using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Lorvirix;

/// <summary>
/// Simplifies argument validation.
/// </summary>
public static class Guard
{
    /// <summary>
    /// Checks an argument to ensure it is not an invalid value for its <see cref="Enum"/> type.
    /// Throws an exception for invalid values.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <param name="value">The value to which the assertion applies.</param>
    /// <param name="argumentName">The name of the argument.</param>
    /// <exception cref="InvalidEnumArgumentException"><paramref name="value"/> is an invalid enum constant of its type.</exception>
    public static void DenyInvalidEnum<T>(T value, string argumentName)
        where T : struct, Enum
    {
        if (!Enum.IsDefined(value))
            throw new InvalidEnumArgumentException(argumentName, (int)(object)value, value.GetType());
    }

    /// <summary>
    /// Checks an argument to ensure it is not an undefined value for its type.
    /// Throws an exception if the value is undefined.
    /// </summary>
    /// <param name="value">The value to which the assertion applies.</param>
    /// <param name="argumentName">The name of the argument.</param>
    /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
    /// <exception cref="InvalidEnumArgumentException"><paramref name="value"/> does not match any defined constants of its type.</exception>
    public static void DenyInvalidEnum([NotNull] Enum? value, string argumentName)
    {
        DenyNull(value, argumentName);
        if (!Enum.IsDefined(value.GetType(), value))
            throw new InvalidEnumArgumentException(argumentName, (int)(object)value, value.GetType());
    }

    /// <summary>
    /// Checks an argument to ensure it is not <see langword="null"/> and, recursively, that none of its elements is <see langword="null"/>.
    /// Throws an exception if the assertion fails.
    /// </summary>
    /// <param name="value">The value to which the assertion applies.</param>
    /// <param name="valueName">The name of the value.</param>
    /// <param name="recursive"><see langword="true"/> to check elements of a collection recursively; otherwise, <see langword="false"/>.</param>
    /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
    [DebuggerStepThrough]
    public static void DenyNull([NotNull] object? value, [CallerArgumentExpression(nameof(value))] string valueName = "", bool recursive = false)
    {
        if (value is null)
            throw new ArgumentNullException(valueName);

        if (recursive)
            if (value is IEnumerable enumerable)
            {
                var n = 0;
                foreach (var e in enumerable)
                {
                    if (e is null)
                    {
                        var name = string.Format(CultureInfo.InvariantCulture, "{0}[{1}]", valueName, n);
                        DenyNull(e, name);
                    }

                    n++;
                }
            }
    }

    /// <summary>
    /// Checks an argument to ensure it is not <see langword="null"/>, or <see cref="string.Empty"/>.
    /// Throws an exception if the assertion fails.
    /// </summary>
    /// <param name="value">The value to which the assertion applies.</param>
    /// <param name="valueName">The name of the value.</param>
    /// <exception cref="ArgumentNullException"><paramref name="value"/> is <see langword="null"/>.</exception>
    /// <exception cref="ArgumentException"><paramref name="value"/> is <see cref="string.Empty"/>.</exception>
    [DebuggerStepThrough]
    public static void DenyNullOrEmpty([NotNull] string? value, [CallerArgumentExpression(nameof(value))] string valueName = "")
    {
        DenyNull(value, valueName);
        if (value.Length == 0)
            throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, GuardResources.StringIsEmpty, valueName), valueName);
    }

    /// <summary>
    /// Checks an argument to ensure it is in the specified range including the edges.
    /// Throws an exception if the assertion fails.
    /// </summary>
    /// <param name="value">The value to which the assertion applies.</param>
    /// <param name="valueName">The name of the value.</param>
    /// <param name="minValue">The minimum value, inclusive.</param>
    /// <param name="maxValue">The maximum value, inclusive.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is out of the expected range.</exception>
    public static void DenyOutOfRange(IComparable value, string valueName, object minValue, object maxValue)
    {
        if (value.CompareTo(minValue) < 0
            || value.CompareTo(maxValue) > 0)
            throw new ArgumentOutOfRangeException(valueName);
    }

    /// <summary>
    /// Checks an argument to ensure it is in the specified range including the edges.
    /// Throws an exception if the assertion fails.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <param name="value">The value to which the assertion applies.</param>
    /// <param name="valueName">The name of the value.</param>
    /// <param name="minValue">The minimum value, inclusive.</param>
    /// <param name="maxValue">The maximum value, inclusive.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is out of the expected range.</exception>
    public static void DenyOutOfRange<T>(T value, string valueName, T minValue, T maxValue)
        where T : IComparable<T>
    {
        if (value.CompareTo(minValue) < 0
            || value.CompareTo(maxValue) > 0)
            throw new ArgumentOutOfRangeException(valueName);
    }

    /// <summary>
    /// Checks an argument to ensure it is in the specified range excluding the edges.
    /// Throws an exception if the assertion fails.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <param name="value">The value to which the assertion applies.</param>
    /// <param name="valueName">The name of the value.</param>
    /// <param name="minValue">The minimum value, exlusive.</param>
    /// <param name="maxValue">The maximum value, exclusive.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is out of the expected range.</exception>
    public static void DenyOutOfRangeExclusive<T>(T value, string valueName, T minValue, T maxValue)
        where T : IComparable<T>
    {
        if (value.CompareTo(minValue) <= 0
            || value.CompareTo(maxValue) >= 0)
            throw new ArgumentOutOfRangeException(valueName);
    }

    /// <summary>
    /// Checks an argument to ensure it is in the specified range including the edges.
    /// Throws an exception if the assertion fails.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    /// <param name="value">The value to which the assertion applies.</param>
    /// <param name="valueName">The name of the value.</param>
    /// <param name="minValue">The minimum value, inclusive.</param>
    /// <param name="maxValue">The maximum value, inclusive.</param>
    /// <exception cref="ArgumentOutOfRangeException"><paramref name="value"/> is out of the expected range.</exception>
    public static void DenyOutOfRangeInclusive<T>(T value, string valueName, T minValue, T maxValue)
        where T : IComparable<T>
    {
        DenyOutOfRange(value, valueName, minValue, maxValue);
    }
}
