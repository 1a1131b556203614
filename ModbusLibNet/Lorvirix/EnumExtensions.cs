using System;

namespace Lorvirix;

internal static class EnumExtensions
{
    /// <summary>
    /// Returns the name of the field with the specified value.
    /// </summary>
    /// <param name="value">The enum value of the field.</param>
    /// <returns>The name of the field.</returns>
    public static string GetName(this Enum value)
    {
        Guard.DenyNull(value, nameof(value));
        // Enum.GetName gives null when no field has this value, such as combined flags.
        return Enum.GetName(value.GetType(), value)!;
    }

    /// <summary>
    /// Returns the name of the field with the specified value.
    /// </summary>
    /// <param name="value">The enum value of the field.</param>
    /// <returns>The name of the field.</returns>
    public static string GetName<TEnum>(this TEnum value) where TEnum : struct, Enum
        => Enum.GetName<TEnum>(value)!;
}
