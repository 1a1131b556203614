/*
 * System.Text.Json converter that maps a node path to and from its plain string form.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

internal sealed class NodePathJsonConverter : System.Text.Json.Serialization.JsonConverter<Codabix.CodabixNodePath>
{
    #region Public Methods

    public override Codabix.CodabixNodePath? Read(ref System.Text.Json.Utf8JsonReader reader, System.Type typeToConvert, System.Text.Json.JsonSerializerOptions options)
    {
        // Only a JSON string token is accepted; numbers, booleans, arrays and objects throw a
        // JsonException.
        if (reader.TokenType != System.Text.Json.JsonTokenType.String)
        {
            throw new System.Text.Json.JsonException(ResourceStrings.jb(2109072060));
        }

        var value = reader.GetString();

        // An empty string yields the default path instead of constructing a path from "".
        if (string.IsNullOrEmpty(value))
        {
            return default(Codabix.CodabixNodePath);
        }

        return new Codabix.CodabixNodePath(value);
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Writes the path's ToString output as a single JSON string value.
    /// </summary>
    public override void Write(System.Text.Json.Utf8JsonWriter writer, Codabix.CodabixNodePath value, System.Text.Json.JsonSerializerOptions options)
    {
        (writer).WriteStringValue((value).ToString());
    }

    #endregion
}
