/*
 * Converts CodabixObject instances to and from Json.NET JObjects, with one property per field
 * keyed by the field's Name. ToJson and ConvertToJsonToken recurse into nested objects and
 * ICodabixArray values. FromJson and ConvertFromJsonToken follow the target CodabixType to rebuild
 * each value as the kind the field declares. Blobs travel as Base64 strings, DateTimes as
 * round-trip ISO 8601 text and TimeSpans as a millisecond count, and each direction reverses the
 * other's encoding.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using Codabix.Collections.Specialized;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Codabix;

public static class CodabixObjectExtensions
{
    [return: NotNullIfNotNull(nameof(@object))]
    public static JObject? ToJson(this CodabixObject? @object)
    {
        if(@object is null)
            return null;

        var fields = @object.GetObjectType().Fields;
        var jObject = new JObject();

        for(int i = 0; i < fields.Count; i++)
        {
            var field = fields[i];
            var value = @object[i];

            // Array values are written element by element into a JArray, each through
            // ConvertToJsonToken, so an object inside the array becomes a nested JObject.
            if(value is ICodabixArray list)
            {
                var jArray = new JArray();
                jObject[field.Name] = jArray;
                foreach(var item in list)
                {
                    jArray.Add(ConvertToJsonToken(item));
                }
            }
            else
            {
                jObject[field.Name] = ConvertToJsonToken(value);
            }
        }

        return jObject;
    }

    [return: NotNullIfNotNull(nameof(jObject))]
    public static CodabixObject? FromJson(JObject? jObject, CodabixType targetObjectType)
    {
        if(jObject is null)
            return null;

        var @object = new CodabixObject(targetObjectType);
        var fields = targetObjectType.Fields;

        for(int i = 0; i < fields.Count; i++)
        {
            var field = fields[i];
            var value = default(object?);
            // A property missing from the JSON leaves the field at its initial null without
            // calling the setter, while an explicit JSON null is assigned.
            var jToken = jObject[field.Name];

            if(jToken is not null)
            {
                if(jToken is JValue jValue && jValue.Value is null)
                {
                    value = null;
                }
                else if(field.FieldType.IsArray)
                {
                    var jArray = (JArray)jToken;
                    var list = new List<object?>();

                    foreach(var item in jArray)
                    {
                        list.Add(ConvertFromJsonToken(item, field.FieldType));
                    }

                    // Each element is converted with the field's own type, and the collected list
                    // is then passed to CodabixConvert.ToList along with that type.
                    value = CodabixConvert.ToList(list, field.FieldType);
                }
                else
                {
                    value = ConvertFromJsonToken(jToken, field.FieldType);
                }

                @object[field.Name] = value;
            }
        }

        return @object;
    }

    internal static JToken ConvertToJsonToken(object? value)
    {
        if(value is null)
            return JValue.CreateNull();

        if(value is CodabixObject codabixObject)
            return codabixObject.ToJson();

        if(value is CodabixBlob codabixBlob)
            return Convert.ToBase64String(codabixBlob.Memory.Span, Base64FormattingOptions.None);

        // The cast to DateTimeOffset takes its offset from the DateTime's Kind: zero for Utc, the
        // local offset otherwise. The "o" format writes that offset into the text.
        if(value is DateTime dateTime)
            return new JValue(((DateTimeOffset)dateTime).ToString("o", CultureInfo.InvariantCulture));

        // For example, a TimeSpan of 1.5 seconds becomes the number 1500, and the reverse path
        // turns 1500 back into 1.5 seconds.
        if(value is TimeSpan timeSpan)
            return new JValue(timeSpan.TotalMilliseconds);

        return new JValue(value);
    }

    internal static object? ConvertFromJsonToken(JToken jToken, CodabixType targetType)
    {
        var jValue = default(JValue);

        if(targetType.TypeCode is CodabixTypeCode.Object)
        {
            if(jToken is not JObject jObject)
                throw new ArgumentException();

            return FromJson(jObject, targetType);
        }
        else if(jToken is JValue jValue_)
        {
            jValue = jValue_;
        }

        if(jValue is null)
            throw new ArgumentException();

        // AssumeUniversal reads text without an offset as UTC. UtcDateTime then returns a Utc-kind
        // DateTime whether or not an offset was present.
        if(targetType.TypeCode is CodabixTypeCode.DateTime)
        {
            var dateTime = DateTimeOffset.Parse(Convert.ToString(jValue.Value, CultureInfo.InvariantCulture) ?? string.Empty, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
            return dateTime.UtcDateTime;
        }
        else if(targetType.TypeCode is CodabixTypeCode.Blob)
        {
            return new CodabixBlob(Convert.FromBase64String(Convert.ToString(jValue.Value, CultureInfo.InvariantCulture)!));
        }
        else if(targetType.TypeCode is CodabixTypeCode.TimeSpan)
        {
            return TimeSpan.FromMilliseconds(Convert.ToDouble(jValue.Value, CultureInfo.InvariantCulture));
        }
        else
        {
            // Other field types receive the value as Json.NET stored it, for example a long for a
            // JSON integer, rather than the field's declared numeric type.
            return jValue.Value;
        }
    }
}
