/*
 * Converts CodabixNodeValueStatus to and from a JSON object with "statusCode" and "statusText".
 * Read matches property names case-insensitively and rejects any other property. Write emits a
 * lowercased code and leaves out a null text.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Codabix;

internal sealed class NodeValueStatusJsonConverter : JsonConverter<CodabixNodeValueStatus>
{
    public override CodabixNodeValueStatus Read( ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options ) {
        using JsonDocument document = JsonDocument.ParseValue( ref reader );
        // A missing statusCode defaults to ok and a missing statusText to null; e.g.
        // {"statusText":"x"} gives (ok, "x"). A repeated property keeps its last value.
        CodabixNodeValueStatusCode statusCode = CodabixNodeValueStatusCode.ok;
        string statusText = null;
        foreach ( JsonProperty property in document.RootElement.EnumerateObject()) {
            switch (property.Name) {
                case var status when status.Equals( "statusCode", StringComparison.InvariantCultureIgnoreCase ): {
                        // A JSON null here is not a string and so throws, as does a name
                        // Enum.Parse cannot match.
                        if ( property.Value.ValueKind == JsonValueKind.String ) {
                            statusCode = Enum.Parse<CodabixNodeValueStatusCode>( property.Value.GetString() ?? string.Empty, true );
                        }
                        else {
                            throw new FormatException( "statusCode was not a string value" );
                        }
                        break;
                    }
                case var status when status.Equals( "statusText", StringComparison.InvariantCultureIgnoreCase ): {
                        // Unlike an absent statusText, an explicit JSON null fails this check and
                        // throws.
                        if ( property.Value.ValueKind == JsonValueKind.String) {
                            statusText = property.Value.GetString();
                        }
                        else {
                            throw new FormatException( "statusText was not a string value" );
                        }
                        break;
                    }
                default:
                    throw new FormatException( $"unknown property {property.Name} for code value status" );
            }
        }
        return new CodabixNodeValueStatus( statusCode, statusText );
    }

    public override void Write( Utf8JsonWriter writer, CodabixNodeValueStatus value, JsonSerializerOptions options ) {
        writer.WriteStartObject();
        writer.WritePropertyName( "statusCode" );
        writer.WriteStringValue( value.StatusCode.ToString().ToLowerInvariant() );
        // Omitting a null text keeps the round trip intact, since Read then leaves it null.
        if ( value.StatusText != null ) {
            writer.WritePropertyName( "statusText" );
            writer.WriteStringValue( value.StatusText );
        }
        writer.WriteEndObject();
    }
}
