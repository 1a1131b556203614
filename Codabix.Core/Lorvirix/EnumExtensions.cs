namespace Lorvirix;

/// <summary>
/// Provides extension methods for <see cref="Enum"/>.
/// </summary>
public static class EnumExtensions
{
    /// <summary>
    /// Retrieves the name of the constant in the specified enumeration that has the specified value.
    /// </summary>
    /// <param name="value">The value whose name is to be retrieved.</param>
    /// <returns>
    /// A string containing the name of the enumerated constant in <paramref name="value"/>
    /// whose value is <paramref name="value"/>; or <see langword="null"/> if no such constant is found.
    /// </returns>
    public static string GetName(this Enum value)
    {
        Guard.DenyNull(value, nameof(value));
        // Enum.GetName returns null when no constant has this value, e.g. a combination of flags;
        // the ! only silences the nullable warning.
        return Enum.GetName(value.GetType(), value)!;
    }

    /// <inheritdoc cref="Enum.GetName{TEnum}(TEnum)"/>
    public static string? GetName<TEnum>(this TEnum value)
        where TEnum : struct, Enum
    {
        // The generic overload avoids boxing the value.
        return Enum.GetName(value);
    }
}
