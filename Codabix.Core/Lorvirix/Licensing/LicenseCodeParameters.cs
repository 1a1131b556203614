/*
 * Holds the limits, flags, feature bits and free-form dictionaries of a license code, and converts
 * them to and from a Newtonsoft JObject. Serialize writes only the values that are set, and
 * Deserialize reads only the keys that are present, so an absent key and a null property mean the
 * same thing. Features are kept in a fixed bit array. They are written either as a list of 1-based
 * feature numbers or as compact "byteIndex:Base64" chunks, and DeserializeFeatures tells the two
 * forms apart by the first element. UserData, Metadata and Options pass through
 * SerializeDictionaryToken and DeserializeDictionaryToken, which mirror each other for nested
 * dictionaries, object arrays and primitive values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json.Linq;
using Lorvirix.ProductModel;

namespace Lorvirix.Licensing;

/// <summary>
/// Parameters of license codes generated to activate features.
/// </summary>
[System.Reflection.Preserve]
public class LicenseCodeParameters
{
    /// <summary>
    /// Date the product usage expires.
    /// </summary>
    public DateTime? DateExpires
    {
        get;
        set;
    }

    /// <summary>
    /// Features that are enabled.
    /// </summary>
    public BitArray Features
    {
        // 2040 bits make 255 bytes. Feature numbers 1 to 2040 map to indices 0 to 2039 through
        // GetFeature and SetFeature, and the array can't be replaced because there is no setter.
        get;
    } = new(2040);
    
    /// <summary>
    /// True if this is an evaluation license.
    /// </summary>
    public bool? IsEvaluation
    {
        get;
        set;
    }

    /// <summary>
    /// True if this is a subscription license.
    /// </summary>
    public bool? IsSubscription
    {
        get;
        set;
    }

    /// <summary>
    /// Maximum times the product is allowed to run.
    /// </summary>
    public short? MaxExecutions
    {
        get;
        set;
    }

    /// <summary>
    /// Maximum number of instances the product can be run at a time.
    /// </summary>
    public short? MaxInstances
    {
        get;
        set;
    }

    /// <summary>
    /// Maximum number of minutes the product can be used per usage.
    /// </summary>
    public short? MaxRuntime
    {
        get;
        set;
    }

    /// <summary>
    /// Maximum number of minutes the product can be used in total.
    /// </summary>
    public short? MaxCumulativeRuntime
    {
        get;
        set;
    }

    /// <summary>
    /// Maximum number of days the product can be used.
    /// </summary>
    public short? MaxUsageDays
    {
        get;
        set;
    }
    /// <summary>
    /// Maximum number of unique days the product can be used.
    /// </summary>
    public short? MaxUniqueUsageDays
    {
        get;
        set;
    }

    /// <summary>
    /// If present, this license code will only work on machines with a machine code.
    /// </summary>
    public byte[]? MachineCode
    {
        // Serialize stores this as Base64 text, and Deserialize decodes it with
        // Convert.FromBase64String.
        get;
        set;
    }

    /// <summary>
    /// Number of users the license permits.
    /// </summary>
    public short? NumberOfUsers
    {
        get;
        set;
    }

    /// <summary>
    /// Date the software maintenance and technical support agreement expires.
    /// </summary>
    public DateTime? SupportExpiryDate
    {
        get;
        set;
    }

    /// <summary>
    /// User defined key/value data.
    /// </summary>
    public Dictionary<string, object?> UserData
    {
        // The dictionary is get-only, so callers and object initializers add entries to the
        // existing instance rather than replacing it, as ToEvaluate does.
        get;
    } = new();

    /// <summary>
    /// Licensing emitter metadata. 
    /// </summary>
    public Dictionary<string, object?> Metadata { get; } = new();

    /// <summary>
    /// Custom options. Secondary and custom parameters that don't fit elsewhere can go here.
    /// </summary>
    public Dictionary<string, object?> Options { get; } = new();

    /// <summary>
    /// Serializes a LicenseCodeParameters object.
    /// </summary>
    /// <param name="parameters"></param>
    /// <param name="jobj"></param>
    public static void Serialize(LicenseCodeParameters parameters, JObject jobj, bool serializeFeaturesHumanReadable = false)
    {
        // Writes into the caller's JObject: keys it sets are overwritten, and any other keys
        // already in jobj stay as they were.
        Guard.DenyNull(parameters, nameof(parameters));
        Guard.DenyNull(jobj, nameof(jobj));

        if (parameters.DateExpires != null)
        {
            var dt = parameters.DateExpires.Value;
            // Converting to UTC first makes the literal trailing Z in the format accurate;
            // ToUniversalTime treats a value of Unspecified kind as local time. The format keeps
            // whole seconds only, so fractional seconds are lost.
            dt = dt.ToUniversalTime();
            jobj[nameof(parameters.DateExpires)] = dt.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }
        if (parameters.SupportExpiryDate != null)
        {
            var dt = parameters.SupportExpiryDate.Value;
            dt = dt.ToUniversalTime();
            jobj[nameof(parameters.SupportExpiryDate)] = dt.ToString("yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture);
        }
        if (parameters.IsEvaluation != null)
            jobj[nameof(parameters.IsEvaluation)] = parameters.IsEvaluation.Value;
        if (parameters.IsSubscription != null)
            jobj[nameof(parameters.IsSubscription)] = parameters.IsSubscription.Value;
        if (parameters.MaxExecutions != null)
            jobj[nameof(parameters.MaxExecutions)] = parameters.MaxExecutions.Value;
        if (parameters.MaxInstances != null)
            jobj[nameof(parameters.MaxInstances)] = parameters.MaxInstances.Value;
        if (parameters.MaxRuntime != null)
            jobj[nameof(parameters.MaxRuntime)] = parameters.MaxRuntime.Value;
        if (parameters.MaxCumulativeRuntime != null)
            jobj[nameof(parameters.MaxCumulativeRuntime)] = parameters.MaxCumulativeRuntime.Value;
        if (parameters.MaxUsageDays != null)
            jobj[nameof(parameters.MaxUsageDays)] = parameters.MaxUsageDays.Value;
        if (parameters.MaxUniqueUsageDays != null)
            jobj[nameof(parameters.MaxUniqueUsageDays)] = parameters.MaxUniqueUsageDays.Value;
        if (parameters.MachineCode != null)
            jobj[nameof(parameters.MachineCode)] = Convert.ToBase64String(parameters.MachineCode);
        if (parameters.NumberOfUsers != null)
            jobj[nameof(parameters.NumberOfUsers)] = parameters.NumberOfUsers.Value;

        // If no bit is set, nothing is yielded and the Features key is left out rather than
        // written as an empty array.
        var features = SerializeFeatures(parameters.Features, serializeFeaturesHumanReadable);
        if (features.Any())
        {
            var value = new JArray();
            jobj[nameof(LicenseCodeParameters.Features)] = value;
            foreach (var item in features)
                value.Add(item);
        }

        // Empty dictionaries are skipped, in the same way that null properties are skipped above.
        if (parameters.UserData.Count > 0)
            jobj[nameof(parameters.UserData)] = SerializeDictionaryToken(parameters.UserData);
        if (parameters.Metadata.Count > 0)
            jobj[nameof(parameters.Metadata)] = SerializeDictionaryToken(parameters.Metadata);
        if (parameters.Options.Count > 0)
            jobj[nameof(parameters.Options)] = SerializeDictionaryToken(parameters.Options);
    }

    /// <summary>
    /// Deserializes a serialized LicenseCodeParameters object.
    /// </summary>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public static LicenseCodeParameters Deserialize(IReadOnlyDictionary<string, object?> parameters) =>
        Deserialize((JObject)SerializeDictionaryToken(parameters));

    /// <summary>
    /// Deserializes a serialized LicenseCodeParameters object.
    /// </summary>
    /// <param name="parameters"></param>
    /// <returns></returns>
    public static LicenseCodeParameters Deserialize(JObject jobj)
    {
        Guard.DenyNull(jobj, nameof(jobj));

        // Starts from a new instance, so every key missing from jobj leaves its property null,
        // Features all false and the dictionaries empty.
        LicenseCodeParameters parameters = new();
        // The text must match the exact layout Serialize writes; any other layout makes ParseExact
        // throw a FormatException.
        if (jobj.TryGetValue(nameof(parameters.DateExpires), out var token))
            parameters.DateExpires = DateTime.ParseExact((string)token!, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        if (jobj.TryGetValue(nameof(parameters.SupportExpiryDate), out token))
            parameters.SupportExpiryDate = DateTime.ParseExact((string)token!, "yyyy-MM-ddTHH:mm:ssZ", CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        if (jobj.TryGetValue(nameof(parameters.IsEvaluation), out token))
            parameters.IsEvaluation = (bool)token!;
        if (jobj.TryGetValue(nameof(parameters.IsSubscription), out token))
            parameters.IsSubscription = (bool)token!;
        if (jobj.TryGetValue(nameof(parameters.MaxExecutions), out token))
            parameters.MaxExecutions = (short)token!;
        if (jobj.TryGetValue(nameof(parameters.MaxInstances), out token))
            parameters.MaxInstances = (short)token!;
        if (jobj.TryGetValue(nameof(parameters.MaxRuntime), out token))
            parameters.MaxRuntime = (short)token!;
        if (jobj.TryGetValue(nameof(parameters.MaxCumulativeRuntime), out token))
            parameters.MaxCumulativeRuntime = (short)token!;
        if (jobj.TryGetValue(nameof(parameters.MaxUsageDays), out token))
            parameters.MaxUsageDays = (short)token!;
        if (jobj.TryGetValue(nameof(parameters.MaxUniqueUsageDays), out token))
            parameters.MaxUniqueUsageDays = (short)token!;
        if (jobj.TryGetValue(nameof(parameters.MachineCode), out token))
            parameters.MachineCode = Convert.FromBase64String((string)token!);
        if (jobj.TryGetValue(nameof(parameters.NumberOfUsers), out token))
            parameters.NumberOfUsers = (short)token!;
        // Each array element is unwrapped to its raw value. That is a string for the compact form
        // and an integer for the numbered form, which DeserializeFeatures then reads.
        if (jobj.TryGetValue(nameof(parameters.Features), out token))
            DeserializeFeatures(parameters.Features, ((JArray)token!).Cast<JValue>().Select(t => t.Value)!);
        // Each value goes through DeserializeDictionaryToken, so nested objects come back as
        // Dictionary<string, object?> and arrays as object?[]. If the token here is not a JSON
        // object, the cast throws InvalidCastException.
        if (jobj.TryGetValue(nameof(parameters.UserData), out token))
            foreach (var property in (JObject)token!)
                parameters.UserData[property.Key] = DeserializeDictionaryToken(property.Value!);
        if (jobj.TryGetValue(nameof(parameters.Metadata), out token))
            foreach (var property in (JObject)token!)
                parameters.Metadata[property.Key] = DeserializeDictionaryToken(property.Value!);
        if (jobj.TryGetValue(nameof(parameters.Options), out token))
            foreach (var property in (JObject)token!)
                parameters.Options[property.Key] = DeserializeDictionaryToken(property.Value!);

        return parameters;
    }

    /// <summary>
    /// Deserializes primitive objects from Newtonsoft JSON tokens.
    /// </summary>
    /// <param name="token"></param>
    /// <returns></returns>
    public static object? DeserializeDictionaryToken(JToken token)
    {
        // JValue covers primitives and JSON null; for null its Value is null.
        if (token as JValue is { } value)
            return value.Value!;
        if (token as JArray is { } array)
            return array.Select(DeserializeDictionaryToken).ToArray();
        if (token as JObject is { } obj)
        {
            var dictionary = new Dictionary<string, object?>();
            foreach (var property in obj.Properties())
                dictionary.Add(property.Name, DeserializeDictionaryToken(property.Value));
            return dictionary;
        }
        // Any other token kind, such as a JProperty, becomes null.
        return null!;
    }

    /// <summary>
    /// Converts primitive types to Newtonsoft JSON tokens.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public static JToken SerializeDictionaryToken(object? value)
    {
        // The dictionary check matches the read-only dictionary interface, which
        // Dictionary<string, object?> implements. That lets the dictionaries produced by
        // DeserializeDictionaryToken serialize back to the same structure.
        if (value as IReadOnlyDictionary<string, object?> is { } dictionary)
            return new JObject(dictionary.Select(t => new JProperty(t.Key, SerializeDictionaryToken(t.Value))));
        if (value as object?[] is { } array)
            return new JArray(array.Select(SerializeDictionaryToken).ToArray());
        // Everything that is neither a dictionary nor an object array is wrapped as a single
        // JValue, and null becomes a JSON null.
        return new JValue(value);
    }

    public static LicenseCodeParameters ToEvaluate()
    {
        // Retailer.Oem is the default retailer.
        return ToEvaluate(Retailer.Oem);
    }

    public static LicenseCodeParameters ToEvaluate(Retailer retailer)
    {
        // Only this comparison changes anything: for the matching retailer two UserData entries
        // take alternate text. All other fields stay at their defaults for every retailer, with
        // null limits, no features and IsEvaluation unset.
        bool isLorvirix = retailer == Retailer.Lorvirix;

        return new()
            {
                UserData =
                {
                    { "product_id", "0000-0000-0000-0000" },
                    { "product_name", "Example Product" },
                    { "product_version", "1.0" }
                    ,{ "evaluation_company", isLorvirix ? "Lorvirix Software" : "Example Reseller" }
                    ,{ "reseller_name", "Example Reseller" }
                    ,{ "reseller_contact", "contact@reseller.example" }
                    ,{ "end_user_name", "Example End User" }
                    ,{ "end_user_contact_name", "Support" }
                    ,{ "end_user_contact_phone", "-" }
                    ,{ "end_user_contact_email", isLorvirix ? "support@vendor.example" : "support@reseller.example" }
                    ,{ "end_user_address_1", "-" }
                    ,{ "end_user_address_2", "" }
                    ,{ "end_user_address_3", "" }
                }
            };
    }

    /// <summary>
    /// This is a lazy iterator. The numbered form yields boxed ints, and the compact form yields
    /// strings.
    /// </summary>
    private static IEnumerable<object> SerializeFeatures(BitArray bits, bool humanReadable)
    {
        if (humanReadable)
        {
            // Yields 1-based numbers; for example, bits 0 and 9 set give 1 and 10.
            for (int i = 0; i < bits.Length; ++i)
            {
                if (bits[i])
                    yield return i + 1;
            }
            yield break;
        }

        // Rounds up to whole bytes, which for 2040 bits is 255.
        var byteCount = (bits.Length + 7) / 8;
        var startIndex = 0;
        // Each pass emits one chunk. It finds the first non-empty byte at or after startIndex,
        // grows the chunk from there, then resumes after it; it stops when no set bit remains.
        while (true)
        {
            bool foundBit = false;
            for (int byteIndex = startIndex; byteIndex < byteCount; ++byteIndex)
            {
                for (int i = byteIndex * 8; i < Math.Min((byteIndex + 1) * 8, bits.Length); ++i)
                {
                    if (bits[i])
                    {
                        startIndex = byteIndex;
                        foundBit = true;
                        break;
                    }
                }
                if (foundBit)
                    break;
            }
            if (!foundBit)
                yield break;

            var noBits = 0;
            var endIndex = startIndex + 1;
            // Grows the chunk across empty bytes until six empty bytes in a row are seen, so gaps
            // of up to five empty bytes stay inside one chunk. Example: with only bytes 0 and 3
            // set, endIndex reaches 10 with noBits at 6.
            while (endIndex < byteCount && noBits < 6)
            {
                bool foundNoBit = true;
                for (int i = endIndex * 8; i < Math.Min((endIndex + 1) * 8, bits.Length); ++i)
                {
                    if (bits[i])
                    {
                        foundNoBit = false;
                        break;
                    }
                }
                if (foundNoBit)
                    ++noBits;
                else
                    noBits = 0;
                ++endIndex;
            }
            // Removes the trailing run of empty bytes so the chunk ends on a non-empty byte. In
            // the example, 10 minus 6 gives endIndex 4, so data is 4 bytes long and the next pass,
            // starting at byte 4, finds nothing and stops.
            endIndex -= noBits;
            var data = new byte[endIndex - startIndex];
            // Bit i goes into byte i/8 - startIndex at position i%8, least significant bit first.
            // DeserializeFeatures reads the same layout back.
            for (int i = startIndex * 8; i < Math.Min(endIndex * 8, bits.Length); ++i)
            {
                if (bits[i])
                    data[i / 8 - startIndex] |= (byte)(1 << (i % 8));
            }
            yield return startIndex.ToString(CultureInfo.InvariantCulture) + ":" + Convert.ToBase64String(data);
            startIndex = endIndex;
        }
    }

    /// <summary>
    /// Only sets bits and never clears them, so the result merges with whatever bits already holds;
    /// Deserialize passes a fresh all-false array.
    /// </summary>
    private static void DeserializeFeatures(BitArray bits, IEnumerable<object> serializedEnabledFeatures)
    {
        if (!serializedEnabledFeatures.Any())
            return;
        // The form is chosen from the first element alone, so every element is treated as being of
        // that same form.
        if (serializedEnabledFeatures.First() is string)
        {
            foreach (var value in serializedEnabledFeatures)
            {
                var fstr = (string)value!;
                var separatorIndex = fstr.IndexOf(':');
                // The text before the colon is the starting byte index and the text after it is
                // the Base64 payload. If there is no colon, IndexOf returns -1 and Substring
                // throws.
                var startIndex = int.Parse(fstr.Substring(0, separatorIndex), CultureInfo.InvariantCulture);
                var data = Convert.FromBase64String(fstr.Substring(separatorIndex + 1));
                // The upper bound is clamped to bits.Length, so payload bits past the end of the
                // array are ignored.
                for (int i = startIndex * 8; i < Math.Min(startIndex * 8 + data.Length * 8, bits.Length); ++i)
                {
                    if ((data[i / 8 - startIndex] & (1 << (i % 8))) != 0)
                        bits[i] = true;
                }
            }
        }
        else
        {
            foreach (var value in serializedEnabledFeatures)
            {
                // Number n sets index n-1. A value of 0, or one above the array length, falls
                // outside the BitArray and throws ArgumentOutOfRangeException.
                var feature = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                bits[feature - 1] = true;
            }
        }
    }

    /// <summary>
    /// Gets if a feature is enabled.
    /// </summary>
    /// <param name="feature"></param>
    /// <returns></returns>
    public bool GetFeature(int feature) =>
        this.Features[feature - 1];

    /// <summary>
    /// Sets if a feature is enabled.
    /// </summary>
    /// <param name="feature"></param>
    /// <param name="value"></param>
    public void SetFeature(int feature, bool value) =>
        this.Features[feature - 1] = value;
}
