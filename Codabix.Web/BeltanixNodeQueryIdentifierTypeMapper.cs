/*
 * Replaces the generated JSON schema for CodabixNodeQueryIdentifier with a hand-written oneOf of
 * three accepted forms: an integer, a 22-character string of letters, digits, hyphen and
 * underscore, and a uuid-formatted string.
 */
using NJsonSchema;
using NJsonSchema.Generation;
using NJsonSchema.Generation.TypeMappers;

namespace Codabix.Web;

public class BeltanixNodeQueryIdentifierTypeMapper : CustomTypeMapper<CodabixNodeQueryIdentifier>
{
    public override JsonSchema CreateSchema(JsonSchemaGeneratorSettings generatorSettings)
    {
        // Builds a new schema object on each call; the top-level example 230 is an integer,
        // matching the first alternative.
        return new JsonSchema
        {
            Description = "A command expression e.g. turn valve on",
            Example =
                230,
            OneOf =
            {
                new JsonSchema
                {
                    // Each alternative has its own example, so documentation can show all three
                    // forms.
                    Type = JsonObjectType.Integer,
                    Format = JsonFormatStrings.Integer,
                    Example = 5
                },
                new JsonSchema
                {
                    Type = JsonObjectType.String,
                    Format = "byte",
                    Example = "CEPpEK23xUi12JUfIVJnVA",
                    Pattern = "/^[A-Za-z0-9\\-_]{22}$/"
                },
                new JsonSchema
                {
                    Type = JsonObjectType.String,
                    Format = "uuid",
                    Example = "b645f766-7387-4db6-b2fd-135f3e3909f6"
                }
            }
        };
    }
}
