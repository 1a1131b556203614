/*
 * Reads a node value from a JSON object by matching its four known property names
 * case-insensitively, in any order. The value member is converted by the class's
 * ReadInternal_Array and ReadInternal_Value helpers. Status, timestamp and value type are
 * deserialized with the same options. Writing delegates to NodeValue's own Write method.
 */
using Codabix.Web;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

internal sealed partial class NodeValueJsonConverter : JsonConverter<NodeValue>
{
    #region Public Methods

    public override NodeValue Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var valueRef = default(JsonElement);
        // Properties absent from the JSON keep whatever a freshly constructed NodeValue holds.
        var nodeValue = new NodeValue();

        // Parsing the whole value into a document advances the reader past it, which a converter's
        // Read must do, and lets the properties be enumerated.
        using (var document = JsonDocument.ParseValue(ref reader))
        {
            {
                var jsonElement = document.RootElement;
                // EnumerateObject needs an object root; an array or scalar root makes it throw
                // InvalidOperationException.
                var enumerator = jsonElement.EnumerateObject();

                while (enumerator.MoveNext())
                {
                    var jsonProperty = enumerator.Current;

                    // nameof gives "Value", so "value" or "VALUE" also match. A repeated property
                    // overwrites the earlier one.
                    if (jsonProperty.Name.Equals(nameof(nodeValue.Value), System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Nested objects are rejected for the value. Arrays go to the array
                        // helper, and every other kind, a JSON null included, goes to the scalar
                        // helper.
                        switch ((valueRef = jsonProperty.Value).ValueKind)
                        {
                            case JsonValueKind.Object:
                                throw new System.FormatException(ResourceStrings.jb(2109071572));

                            case JsonValueKind.Array:
                                nodeValue.Value = ReadInternal_Array(jsonProperty.Value);
                                break;

                            default:
                                nodeValue.Value = ReadInternal_Value(jsonProperty.Value);
                                break;
                        }
                    }
                    else if (jsonProperty.Name.Equals(nameof(nodeValue.Status), System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // Deserializing from the raw text lets any converter registered in options
                        // handle the status, for example a string enum form.
                        nodeValue.Status = System.Text.Json.JsonSerializer.Deserialize<Codabix.CodabixNodeValueStatus>((valueRef = jsonProperty.Value).GetRawText(), options);
                    }
                    else if (jsonProperty.Name.Equals(nameof(nodeValue.Timestamp), System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        nodeValue.Timestamp = System.Text.Json.JsonSerializer.Deserialize<System.DateTime>((valueRef = jsonProperty.Value).GetRawText(), options);
                    }
                    else if (jsonProperty.Name.Equals(nameof(nodeValue.ValueType), System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        nodeValue.ValueType = System.Text.Json.JsonSerializer.Deserialize<Codabix.CodabixType>((valueRef = jsonProperty.Value).GetRawText(), options);
                    }
                    else
                    {
                        // Any other property name fails the whole read instead of being skipped.
                        throw new System.FormatException($"Unknown node value property {jsonProperty.Name}{ResourceStrings.jb(2109072150)}");
                    }
                }
            }
        }

        return nodeValue;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Calls an instance Write on the value, passing the same object as both receiver and argument.
    /// </summary>
    public override void Write(Utf8JsonWriter writer, NodeValue value, JsonSerializerOptions options)
    {
        (value).Write(writer, value, options);
    }

    #endregion
}
