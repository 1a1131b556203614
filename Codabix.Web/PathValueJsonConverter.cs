/*
 * Converts a path value to and from a bare JSON value rather than an object. Reading sends arrays
 * and scalars through the class's ReadInternal helpers, and writing serializes only the inner
 * value with the caller's options.
 */
using Codabix.Web;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

internal sealed partial class PathValueJsonConverter : JsonConverter<PathValue>
{
    #region Public Methods

    public override PathValue Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var elementRef = default(JsonElement);
        var pathValue = new PathValue();

        using (var document = JsonDocument.ParseValue(ref reader))
        {
            // An object root is rejected. Arrays go to the array helper, and every other kind goes
            // to the scalar helper.
            switch ((elementRef = document.RootElement).ValueKind)
            {
                case JsonValueKind.Object:
                    throw new System.FormatException(ResourceStrings.jb(2109071777));

                case JsonValueKind.Array:
                    pathValue.Value = ReadInternal_Array(elementRef);
                    break;

                default:
                    pathValue.Value = ReadInternal_Value(elementRef);
                    break;
            }
        }

        return pathValue;
    }

    #endregion

    #region Public Methods

    public override void Write(Utf8JsonWriter writer, PathValue value, JsonSerializerOptions options)
    {
        // Only the inner Value is written, so the wrapper leaves no trace in the output, mirroring
        // the bare form that Read expects.
        System.Text.Json.JsonSerializer.Serialize(writer, value.Value, options);
    }

    #endregion
}
