using System;

namespace Codabix.EntityModel.Primitives
{
    /// <summary>
    /// The argument checks the S7 channel settings call on the values they are given.
    /// </summary>
    internal static class GuardExtensions
    {
        public static void DenyNullOrEmpty(this string? value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentException("The value must not be null or empty.", nameof(value));
            }
        }

        public static void DenyOutOfRange(this int value, int minimum, int maximum)
        {
            if (value < minimum || value > maximum)
            {
                throw new ArgumentOutOfRangeException(nameof(value), value, $"The value must be between {minimum} and {maximum}.");
            }
        }
    }
}
