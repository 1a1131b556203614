using System;
using System.Globalization;

namespace Codabix.Handlers.Configuration
{
    internal static class ValueFormatting
    {
        /// <summary>Formats a node value (one element of an array) as the configuration shows it (invariant culture).</summary>
        public static string ToHumanReadableString(this object value)
        {
            return value switch
            {
                null => null,
                string text => text,
                bool flag => flag ? "true" : "false",
                DateTime time => time.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture),
                double number => number.ToString("R", CultureInfo.InvariantCulture),
                float number => number.ToString("R", CultureInfo.InvariantCulture),
                IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
                _ => value.ToString(),
            };
        }
    }
}
