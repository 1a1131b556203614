using System;
using System.Data;
using System.Globalization;

/// <summary>
/// Converts the column values of backed up table rows to and from the text kept in the backup archive.
/// A null text is a database NULL.
/// </summary>
internal static class ValueConverter
{
    /// <summary>
    /// Converts the text of a column value of the type <paramref name="dataType"/> back into the value (null for a database NULL).
    /// </summary>
    public static object? fo(DbType dataType, string? text)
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
            DbType.String => text,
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
            DbType.String => Convert.ToString(value, CultureInfo.InvariantCulture),
            _ => throw new NotSupportedException($"Column type {dataType} is not supported in backups."),
        };
    }
}
