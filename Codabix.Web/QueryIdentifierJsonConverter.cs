/*
 * Maps a node query identifier to and from JSON in three forms: a numeric id, a GUID string, or a
 * dotted or path string. Reading picks the form from the token type, and writing picks it from the
 * runtime type of the identifier's Value.
 */
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text;

internal sealed class QueryIdentifierJsonConverter : System.Text.Json.Serialization.JsonConverter<Codabix.CodabixNodeQueryIdentifier>
{
    #region Public Methods

    public override Codabix.CodabixNodeQueryIdentifier Read(ref System.Text.Json.Utf8JsonReader reader, System.Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
    {
        var queryIdentifier = default(Codabix.CodabixNodeQueryIdentifier);

        // GetInt64 throws for numbers that do not fit a long or are fractional, such as 1.5.
        if (reader.TokenType == JsonTokenType.Number)
        {
            queryIdentifier = new Codabix.CodabixNodeQueryIdentifier(reader.GetInt64());
        }
        else if (reader.TokenType == JsonTokenType.String)
        {
            var asGuid = default(System.Guid);

            // Strings that read as a GUID become GUID identifiers, and any other string falls
            // through to the identifier's own Parse.
            if (reader.TryGetGuid(out asGuid))
            {
                queryIdentifier = new Codabix.CodabixNodeQueryIdentifier(asGuid);
            }
            else
            {
                queryIdentifier = Codabix.CodabixNodeQueryIdentifier.Parse(reader.GetString() ?? string.Empty);
            }
        }
        else
        {
            // Objects, arrays and booleans all end up here and throw.
            throw new System.FormatException(ResourceStrings.jb(2109072028));
        }

        return queryIdentifier;
    }

    #endregion

    #region Public Methods

    public override void Write(System.Text.Json.Utf8JsonWriter writer, Codabix.CodabixNodeQueryIdentifier value, System.Text.Json.JsonSerializerOptions options)
    {
        // A long is written as a JSON number and a GUID as a string, matching the two direct forms
        // that Read recognizes.
        switch ((value).Value)
        {
            case long valueAsLong:
                (writer).WriteNumberValue(valueAsLong);
                break;

            case System.Guid valueAsGuid:
                (writer).WriteStringValue(valueAsGuid);
                break;

            // Any other Value must be a sequence of longs or a node path; a value of any other
            // type makes the cast below throw InvalidCastException.
            default:
                // The elements are joined with dots, so 1, 20 and 3 become "1.20.3", and an empty
                // sequence writes an empty string.
                if ((value).Value is System.Collections.Generic.IEnumerable<System.Int64> valueAsEnumerableLong)
                {
                    var stringBuilder = new System.Text.StringBuilder();
                    var isFirst = true;

                    foreach (var valueNode in valueAsEnumerableLong)
                    {
                        if (!isFirst)
                        {
                            stringBuilder.Append('.');
                        }

                        stringBuilder.Append((valueNode));
                        isFirst = false;
                    }

                    (writer).WriteStringValue(stringBuilder.ToString());
                }
                else
                {
                    (writer).WriteStringValue(((Codabix.CodabixNodePath)(value).Value).ToString());
                }

                break;
        }
    }

    #endregion
}
