/*
 * Reads TimeSpan from a number of milliseconds or a string that TimeSpan.TryParse accepts; e.g.
 * 1500 gives 1.5 seconds and "00:01:30" gives 90 seconds. Any other token throws FormatException.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

internal sealed class TimeSpanJsonConverter : JsonConverter<TimeSpan>
{
    public override TimeSpan Read( ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options ) {
        if ( reader.TokenType == JsonTokenType.Number ) {
            return TimeSpan.FromMilliseconds( reader.GetDouble() );
        }
        if ( reader.TokenType == JsonTokenType.String ) {
            if ( TimeSpan.TryParse( reader.GetString(), out TimeSpan value ) ) return value;
            throw new FormatException( "timespan textual value could not be parsed" );
        }
        else {
            throw new FormatException( "timespan value was neither textual nor numeric" );
        }
    }
    /// <summary>
    /// Output is always the constant-format string, so a numeric input is written back as e.g.
    /// "00:00:01.5000000".
    /// </summary>
    public override void Write( Utf8JsonWriter writer, TimeSpan value, JsonSerializerOptions options ) => writer.WriteStringValue( value.ToString() );
}
