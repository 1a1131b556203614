namespace Codabix
{
    using System;
    using System.Globalization;

    public static partial class CodabixConvert
    {
        /// <summary>
        /// Converts a value to the .NET type of the type code (see <see cref="CodabixType.GetUnderlyingType(CodabixTypeCode, bool)"/>).
        /// Numbers given as strings that are not whole are rounded for integer types; date/times are UTC (ISO 8601 strings),
        /// time spans are milliseconds and blobs are Base64 strings, as in <see cref="CodabixObjectExtensions"/>.
        /// </summary>
        public static object? ChangeType(object? value, CodabixTypeCode typeCode, IFormatProvider provider)
        {
            if (value is null || typeCode == CodabixTypeCode.Null)
                return null;

            var context = new FormatContext { Provider = provider ?? CultureInfo.InvariantCulture };

            switch (typeCode)
            {
                case CodabixTypeCode.String:
                    return value switch
                    {
                        string s => s,
                        DateTime d => ((DateTimeOffset)d.ToUniversalTime()).ToString("o", CultureInfo.InvariantCulture),
                        TimeSpan t => t.TotalMilliseconds.ToString(context.Provider),
                        IFormattable f => f.ToString(null, context.Provider),
                        _ => value.ToString(),
                    };
                case CodabixTypeCode.Blob:
                    return value switch
                    {
                        CodabixBlob b => b,
                        byte[] bytes => new CodabixBlob(bytes),
                        string s => new CodabixBlob(Convert.FromBase64String(s)),
                        _ => throw new InvalidCastException($"A value of type {value.GetType()} cannot be converted to {typeCode}."),
                    };
                case CodabixTypeCode.Boolean:
                    return value is string bs && double.TryParse(bs, NumberStyles.Float, context.Provider, out var bd) ? bd != 0 : Convert.ToBoolean(value, context.Provider);
                case CodabixTypeCode.SByte:
                    return FormatIConvertibleNumberOrString(value, Convert.ToSByte, ref context);
                case CodabixTypeCode.Byte:
                    return FormatIConvertibleNumberOrString(value, Convert.ToByte, ref context);
                case CodabixTypeCode.Int16:
                    return FormatIConvertibleNumberOrString(value, Convert.ToInt16, ref context);
                case CodabixTypeCode.UInt16:
                    return FormatIConvertibleNumberOrString(value, Convert.ToUInt16, ref context);
                case CodabixTypeCode.Int32:
                    return FormatIConvertibleNumberOrString(value, Convert.ToInt32, ref context);
                case CodabixTypeCode.UInt32:
                    return FormatIConvertibleNumberOrString(value, Convert.ToUInt32, ref context);
                case CodabixTypeCode.Int64:
                    return FormatIConvertibleNumberOrString(value, Convert.ToInt64, ref context);
                case CodabixTypeCode.UInt64:
                    return FormatIConvertibleNumberOrString(value, Convert.ToUInt64, ref context);
                case CodabixTypeCode.Single:
                    return Convert.ToSingle(value, context.Provider);
                case CodabixTypeCode.Double:
                    return Convert.ToDouble(value, context.Provider);
                case CodabixTypeCode.Decimal:
                    return Convert.ToDecimal(value, context.Provider);
                case CodabixTypeCode.DateTime:
                    return value switch
                    {
                        DateTime d => d.Kind == DateTimeKind.Local ? d.ToUniversalTime() : d,
                        DateTimeOffset o => o.UtcDateTime,
                        string s => DateTimeOffset.Parse(s, context.Provider, DateTimeStyles.AssumeUniversal).UtcDateTime,
                        _ => Convert.ToDateTime(value, context.Provider),
                    };
                case CodabixTypeCode.TimeSpan:
                    return value switch
                    {
                        TimeSpan t => t,
                        string s when !double.TryParse(s, NumberStyles.Float, context.Provider, out _) => TimeSpan.Parse(s, context.Provider),
                        _ => TimeSpan.FromMilliseconds(Convert.ToDouble(value, context.Provider)),
                    };
                case CodabixTypeCode.Object:
                    return value is CodabixObject ? value : throw new InvalidCastException($"A value of type {value.GetType()} cannot be converted to {typeCode}.");
                default:
                    throw new ArgumentOutOfRangeException(nameof(typeCode));
            }
        }
    }
}
