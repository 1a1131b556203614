/*
 * Converts HistoryNodeValue by reading it as a NodeValue with the same options and wrapping it, so
 * a JSON null gives null. Writing is handed to the value's own Write method.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Codabix.Web;

internal sealed class HistoryNodeValueJsonConverter : JsonConverter<HistoryNodeValue>
{
    public override HistoryNodeValue? Read( ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options ) {
        NodeValue? nodeValue = JsonSerializer.Deserialize<NodeValue>( ref reader, options );
        if ( nodeValue != null ) {
            return new HistoryNodeValue( nodeValue );
        }
        return null;
    }
    public override void Write( Utf8JsonWriter writer, HistoryNodeValue value, JsonSerializerOptions options ) {
        value.Write( writer, value, options );
    }
}
