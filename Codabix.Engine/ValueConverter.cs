using System;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;

/// <summary>
/// Converts the column values of backed up table rows to and from the text kept in the backup archive.
/// A null text is a database NULL.
/// </summary>
internal static class ValueConverter
{
    /// <summary>
    /// Converts the text of a column value of the type <paramref name="dataType"/> back into the value (null for a database NULL).
    /// </summary>
    public static object? FromText(DbType dataType, string? text)
    {
        if (text == null)
            return null;

        return dataType switch
        {
            DbType.Int64 => long.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture),
            DbType.Int32 => int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture),
            DbType.Double => double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture),
            DbType.Boolean => bool.Parse(text),
            DbType.DateTime => DateTime.ParseExact(text, "o", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind),
            DbType.Binary => Convert.FromBase64String(text),
            DbType.String => UnescapeText(text),
            _ => throw new NotSupportedException($"Column type {dataType} is not supported in backups."),
        };
    }

    /// <summary>
    /// Converts a column value of the type <paramref name="dataType"/> into the text kept in the backup (null for a database NULL).
    /// </summary>
    public static string? ToText(DbType dataType, object? value)
    {
        if (value == null || value is DBNull)
            return null;

        return dataType switch
        {
            DbType.Int64 => Convert.ToInt64(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
            DbType.Int32 => Convert.ToInt32(value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture),
            DbType.Double => Convert.ToDouble(value, CultureInfo.InvariantCulture).ToString("R", CultureInfo.InvariantCulture),
            DbType.Boolean => Convert.ToBoolean(value, CultureInfo.InvariantCulture) ? "true" : "false",
            DbType.DateTime => Convert.ToDateTime(value, CultureInfo.InvariantCulture).ToString("o", CultureInfo.InvariantCulture),
            DbType.Binary => Convert.ToBase64String((byte[])value),
            DbType.String => EscapeText(Convert.ToString(value, CultureInfo.InvariantCulture)!),
            _ => throw new NotSupportedException($"Column type {dataType} is not supported in backups."),
        };
    }

    /// <summary>
    /// Escapes the characters that XML cannot hold (control characters, unpaired surrogates) as <c>\uXXXX</c>, and the backslash as <c>\\</c>.
    /// </summary>
    private static string EscapeText(string text)
    {
        StringBuilder? escaped = null;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (char.IsHighSurrogate(c) && i + 1 < text.Length && char.IsLowSurrogate(text[i + 1]))
            {
                escaped?.Append(c).Append(text[i + 1]);
                i++;
                continue;
            }

            if (c != '\\' && XmlConvert.IsXmlChar(c))
            {
                escaped?.Append(c);
                continue;
            }

            escaped ??= new StringBuilder(text, 0, i, text.Length + 16);
            if (c == '\\')
                escaped.Append(@"\\");
            else
                escaped.Append(@"\u").Append(((int)c).ToString("X4", CultureInfo.InvariantCulture));
        }

        return escaped?.ToString() ?? text;
    }

    private static string UnescapeText(string text)
    {
        int index = text.IndexOf('\\');
        if (index < 0)
            return text;

        var unescaped = new StringBuilder(text, 0, index, text.Length);
        for (int i = index; i < text.Length; i++)
        {
            char c = text[i];
            if (c == '\\' && i + 1 < text.Length && text[i + 1] == '\\')
            {
                unescaped.Append('\\');
                i++;
            }
            else if (c == '\\' && i + 5 < text.Length && text[i + 1] == 'u')
            {
                unescaped.Append((char)int.Parse(text.AsSpan(i + 2, 4), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
                i += 5;
            }
            else
            {
                unescaped.Append(c);
            }
        }

        return unescaped.ToString();
    }
}
