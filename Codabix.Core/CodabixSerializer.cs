/*
 * Converts values described by a CodabixType to strings and back. Scalars go through DeserializeEx
 * and SerializeEx, which pick a text form by type code: invariant-culture numbers, round-trip date
 * and time formats, a media type, file name and base64 form for blobs, and a comma-terminated
 * field list for objects. Arrays and object fields hold other serialized values, so each nested
 * item is passed through EscapeEx, which turns every comma and backslash into a two-character
 * sequence. UnescapeEx undoes this after splitting, so a plain comma split works as the separator
 * at every nesting level.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

using Codabix.Collections.Specialized;

using Lorvirix;

namespace Codabix
{
    public static class CodabixSerializer
    {
        /// <summary>
        /// Reverses Serialize: array types are split on commas and parsed element by element, and
        /// every other type goes straight to DeserializeEx.
        /// </summary>
        public static object? Deserialize(string value, CodabixType valueType)
        {
            if (!valueType.IsArray) return DeserializeEx(value, valueType);
            else if (valueType.IsArray)
            {
                // A byte array without commas is read as the base64 form that Serialize writes; a
                // comma list is still accepted and parsed element by element.
                if (valueType.TypeCode == CodabixTypeCode.Byte && !value.Contains(","))
                {
                    return new CodabixArray<byte>(Convert.FromBase64String(value));
                }

                // Serialize puts a comma before a non-empty list, so a leading empty item is
                // skipped. For ",1,2" the items are "", "1" and "2", and the array holds two
                // elements; for the empty string Split yields one empty item, first is false, and
                // the array is empty.
                bool first = value.Length > 0 && value[0] != ',';
                var items = value.Split(',');
                for (int i = first ? 0 : 1; i < items.Length; i++) items[i] = UnescapeEx(items[i]);

                // The element CLR type comes from the array's underlying type, while each element
                // is still parsed by the array CodabixType's type code in DeserializeEx.
                Type type = valueType.UnderlyingType.GetElementType()!;
                // Create an array of the type
                var array = Array.CreateInstance(type, items.Length - (first ? 0 : 1));
                // Fill the array with the values
                int index = 0;
                for (int i = first ? 0 : 1; i < items.Length; i++)
                {
                    array.SetValue(DeserializeEx(items[i], valueType), index++);
                }

                // Create a new CodabixArray<>
                return typeof(CodabixArray<>).MakeGenericType(type).GetConstructor(new Type[] { array.GetType() })!.Invoke(new object[] { array });
            }
            else return value;
        }

        /// <summary>
        /// Non-array values become a single scalar string. Byte arrays become base64, and other
        /// arrays get a comma before every escaped element, so [1, 2.5] gives ",1,2.5" and an empty
        /// array gives the empty string.
        /// </summary>
        public static string Serialize(object? value, CodabixType valueType)
        {
            var valueArray = value as ICodabixArray;
            var valuesArray = valueArray;

            if (valuesArray == null) return SerializeEx(value, valueType);
            if (valueType.IsArray && valueType.TypeCode == CodabixTypeCode.Byte)
            {
                return Convert.ToBase64String(((CodabixArray<byte>)valuesArray).ToArray());
            }
            else
            {
                // Escaping keeps commas inside element text, such as in strings or object values,
                // from being taken as separators when Deserialize splits.
                IReadOnlyList<string> parts = valuesArray.SelectList(x => EscapeEx(SerializeEx(x, valueType)));
                if (parts.Count > 0) return "," + string.Join(",", parts);
                else return string.Empty;
            }
        }

        /// <summary>
        /// Parses one already unescaped scalar by type code; the Null type returns null without
        /// reading value, and String returns the text unchanged.
        /// </summary>
        private static object? DeserializeEx(string? value, CodabixType valueType)
        {
            switch (valueType.TypeCode)
            {
                case CodabixTypeCode.Null:
                    return null;
                case CodabixTypeCode.String:
                    return value;
                case CodabixTypeCode.DateTime:
                    // RoundtripKind keeps the DateTimeKind recorded in the text, so a UTC value is
                    // read back as UTC rather than converted to local time.
                    return DateTime.ParseExact(value!, Rfc3339.FullDateTimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
                case CodabixTypeCode.TimeSpan:
                    return TimeSpan.ParseExact(value!, Rfc3339.RoundTripTimeSpanFormat, CultureInfo.InvariantCulture);
            }
            if (valueType.IsNumeric)
            {
                switch (valueType.TypeCode)
                {
                    case CodabixTypeCode.Int64: // needed, because the double cannot hold a bigger value than up to 9,007,199,254,740,991
                        return long.Parse(value!, CultureInfo.InvariantCulture);
                    case CodabixTypeCode.UInt64: // needed, because the double cannot hold a bigger value than up to 9,007,199,254,740,991
                        return ulong.Parse(value!, CultureInfo.InvariantCulture);
                    default:
                        // Other numeric types are parsed as double and then converted to the
                        // target type, which matches the double-based text the writer produces for
                        // them.
                        return CodabixConvert.ChangeType(double.Parse(value!, CultureInfo.InvariantCulture), valueType);
                }
            }
            else
            {
                switch (valueType.TypeCode)
                {
                    case CodabixTypeCode.Blob:
                        {
                            string? mediaType = null;
                            string? filename = null;

                            // Blob text is "mediaType;fileName,base64". Base64 has no ';' or ',',
                            // so the last ';' ends the media type and the last ',' after it ends
                            // the file name; an empty media type (';' at index 0) stays null. For
                            // "text/plain;a.txt,QQ==" this gives text/plain, a.txt and the data
                            // QQ==.
                            int n = value!.LastIndexOf(';');
                            if (n >= 0)
                            {
                                if (n > 0)
                                {
                                    mediaType = value!.Substring(0, n);
                                }
                                value = value[(n + 1)..];
                            }

                            n = value!.LastIndexOf(',');
                            if (n >= 0)
                            {
                                filename = value.Substring(0, n);
                                value = value[(n + 1)..];
                            }

                            return new CodabixBlob(Convert.FromBase64String(value!), mediaType, filename);
                        }
                    case CodabixTypeCode.Object:
                        {
                            // Each field ends with a comma, and a field starting with ':' holds an
                            // escaped value; anything else, such as the writer's '_', means null.
                            // For two fields, "_,:a\_b," gives null and then the string "a,b".
                            var values = value.AsSpan();
                            var result = new CodabixObject(valueType);
                            for (int i = 0; i < valueType.Fields!.Count; i++)
                            {
                                var field = valueType.Fields[i];
                                int commaIndex = values.IndexOf(',');
                                var currentValue = values.Slice(0, commaIndex);
                                values = values[(commaIndex + 1)..];
                                if (currentValue[0] != ':')
                                {
                                    result[i] = null;
                                }
                                else
                                {
                                    // Nested values go through Deserialize so that array-typed
                                    // fields are split again after unescaping.
                                    result[i] = Deserialize(UnescapeEx(currentValue[1..].ToString()), field.FieldType);
                                }
                            }
                            return result;
                        }
                    default:
                        throw new ArgumentException("CodabixType " + valueType.Name + " is not deserializable.");
                }
            }
        }

        /// <summary>
        /// Replaces each comma with backslash-underscore and each backslash with two backslashes,
        /// so the output has no commas; for example a,b\c becomes a\_b\\c.
        /// </summary>
        private static string EscapeEx(ReadOnlySpan<char> value)
        {
            var sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                var chr = value[i];
                switch (chr)
                {
                    case ',':
                        sb.Append(@"\_");
                        continue;

                    case '\\':
                        sb.Append(@"\\");
                        continue;
                }
                sb.Append(chr);
            }
            return sb.ToString();
        }

        private static string SerializeEx(object? value, CodabixType valueType)
        {
            // The Null type writes an empty string before the null check, matching DeserializeEx,
            // which ignores the text for that type.
            if (valueType.TypeCode == CodabixTypeCode.Null) return string.Empty;

            Guard.DenyNull(value);

            switch (valueType.TypeCode)
            {
                case CodabixTypeCode.String:
                    return (string)value!;
                case CodabixTypeCode.DateTime:
                    return ((DateTime)value!).ToString(Rfc3339.FullDateTimeFormat, CultureInfo.InvariantCulture);
                case CodabixTypeCode.TimeSpan:
                    return ((TimeSpan)value!).ToString(Rfc3339.RoundTripTimeSpanFormat, CultureInfo.InvariantCulture);
            }
            if (valueType.IsNumeric)
            {
                switch (valueType.TypeCode)
                {
                    case CodabixTypeCode.Int64: // needed, because the double cannot hold a bigger value than up to 9,007,199,254,740,991
                        return ((long)value!).ToString(CultureInfo.InvariantCulture);
                    case CodabixTypeCode.UInt64: // needed, because the double cannot hold a bigger value than up to 9,007,199,254,740,991
                        return ((ulong)value!).ToString(CultureInfo.InvariantCulture);
                    default:
                        // Other numeric types are written through double with a custom format that
                        // has no exponent and no trailing zeros, so 3 becomes "3" and 2.5 becomes
                        // "2.5".
                        return ((double)CodabixConvert.ChangeType(value, CodabixTypeCode.Double)!).ToString("0.#################################################################", CultureInfo.InvariantCulture);
                }
            }
            else
            {
                switch (valueType.TypeCode)
                {
                    case CodabixTypeCode.Blob:
                        {
                            var blob = (CodabixBlob)value!;
                            byte[] rawData = blob.ToArray();
                            var sb = new StringBuilder();
                            // The ';' is always written, and ',' follows the file name only when
                            // one is present, so the reader can tell a missing file name from the
                            // base64 data.
                            if (blob.MediaType != null) sb.Append(blob.MediaType);
                            sb.Append(';');
                            if (blob.FileName != null) sb.Append(blob.FileName).Append(',');
                            sb.Append(Convert.ToBase64String(rawData));
                            return sb.ToString();
                        }
                    case CodabixTypeCode.Object:
                        {
                            var fieldValues = ((CodabixObject)value!).GetFieldValues();
                            var sb = new StringBuilder();
                            for (int i = 0; i < valueType.Fields!.Count; i++)
                            {
                                var field = valueType.Fields[i];
                                var currentValue = fieldValues[i];
                                // Null fields are written as "_" and others as ':' plus the
                                // escaped text, each followed by ','; the reader relies on this
                                // trailing comma to find where every field ends.
                                if (currentValue == null) sb.Append("_");
                                else
                                {
                                    // Serialize rather than SerializeEx lets a field hold an
                                    // array, and EscapeEx then hides that array's commas inside
                                    // this field.
                                    string raw = Serialize(currentValue, field.FieldType);
                                    sb.Append(':').Append(EscapeEx(raw));
                                }
                                sb.Append(',');
                            }
                            return sb.ToString();
                        }
                    default:
                        throw new ArgumentException("CodabixType " + valueType.Name + " is not serializable.");
                }
            }
        }

        /// <summary>
        /// Reverses EscapeEx; a backslash followed by any other character, or at the very end, is
        /// kept as written.
        /// </summary>
        private static string UnescapeEx(ReadOnlySpan<char> value)
        {
            var sb = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                var chr = value[i];
                if (chr == '\\' && i + 1 < value.Length)
                {
                    if (value[i + 1] == '_') { sb.Append(','); i++; continue; }
                    if (value[i + 1] == '\\') { sb.Append('\\'); i++; continue; }
                }
                sb.Append(chr);
            }
            return sb.ToString();
        }
    }
}
