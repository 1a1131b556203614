/*
 * Converts CodabixType values to and from JSON. Read takes either a bare type name string or an
 * object with a required "type" name and an optional boolean "array". Names match the enum
 * case-insensitively, and both forms end in CodabixType.GetType. Write always produces the object
 * form with a lowercased name, so its output reads back through the object branch.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Codabix;

internal sealed class CodabixTypeJsonConverter : JsonConverter<CodabixType>
{
    public override CodabixType Read( ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options ) {
        CodabixTypeCode typeCode = CodabixTypeCode.any;
        bool isArray = false;
        // A bare string never marks an array; e.g. "ANY" yields GetType(any, false, true).
        if ( reader.TokenType == JsonTokenType.String ) {
            typeCode = Enum.Parse<CodabixTypeCode>( reader.GetString() ?? string.Empty, true );
        }
        else if ( reader.TokenType == JsonTokenType.StartObject ) {
            // ParseValue consumes the whole object, leaving the reader at its end as a converter
            // must.
            JsonDocument document = JsonDocument.ParseValue( ref reader );
            if ( document.RootElement.TryGetProperty( "type", out JsonElement typeElement ) ) {
                typeCode = Enum.Parse<CodabixTypeCode>( typeElement.GetString() ?? string.Empty, true );
                // A missing "array" keeps isArray false; {"type":"any","array":true} gives an
                // array of any.
                if ( document.RootElement.TryGetProperty( "array", out JsonElement arrayElement ) ) {
                    if ( arrayElement.ValueKind is JsonValueKind.True or JsonValueKind.False ) {
                        isArray = arrayElement.GetBoolean();
                    }
                    else {
                        throw new FormatException( "array type is neither true of false value" );
                    }
                }
            }
            else {
                throw new FormatException( "codabix type object did not include type property" );
            }
        }
        else {
            throw new FormatException();
        }
        return CodabixType.GetType( typeCode, isArray, true );
    }
    public override void Write( Utf8JsonWriter writer, CodabixType value, JsonSerializerOptions options ) {
        writer.WriteStartObject();
        writer.WritePropertyName( "type" );
        writer.WriteStringValue( value.TypeCode.ToString().ToLowerInvariant() );
        // "array" is written only when true, matching Read's default of false.
        if ( value.IsArray ) {
            writer.WritePropertyName( "array" );
            JsonSerializer.Serialize( writer, value.IsArray, options );
        }
        writer.WriteEndObject();
    }
}
