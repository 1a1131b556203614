/*
 * Reads ReadValueNode with a fresh options set built by JsonOptionConfigurator, minus its first
 * ReadValueNode converter, so the nested Deserialize call does not dispatch back into such a
 * converter. Writing is handed to the value itself.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Linq;
using Codabix;
using Codabix.Web;

internal sealed class ReadValueNodeJsonConverter : JsonConverter<ReadValueNode>
{
    public override ReadValueNode Read( ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options ) {
        // The caller's options are ignored when reading; only this new set is used.
        JsonSerializerOptions localOptions = new JsonSerializerOptions();
        JsonOptionConfigurator.Configure( localOptions );
        var abstractNodeConverter = localOptions.Converters.Where( converter => converter is JsonConverter<ReadValueNode> ).First();
        if ( abstractNodeConverter != null ) {
            localOptions.Converters.Remove( abstractNodeConverter );
        }
        return JsonSerializer.Deserialize<ReadValueNode>( ref reader, localOptions )!;
    }
    public override void Write( Utf8JsonWriter writer, ReadValueNode value, JsonSerializerOptions options ) => value.Write( writer, value, options );
}
