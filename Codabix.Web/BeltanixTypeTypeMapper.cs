/*
 * Maps CodabixType in generated JSON schemas to a shared object schema holding a required "type"
 * property that references the CodabixTypeCode schema and an optional boolean "array" defaulting
 * to false. The object schema is registered with the resolver on the first call, and every use of
 * CodabixType then becomes a reference to it.
 */
using NJsonSchema;
using NJsonSchema.Generation;
using NJsonSchema.Generation.TypeMappers;

namespace Codabix.Web;

public class BeltanixTypeTypeMapper : CustomTypeMapper<CodabixType>
{
    public override void GenerateSchema(JsonSchema schema, TypeMapperContext context)
    {
        // Runs first so the CodabixTypeCode schema can be fetched from the resolver when
        // baseTypeSchema is built below.
        CreateAndAddDefaultSchema<CodabixTypeCode>(schema, context, null);

        // Only the first call registers the object schema; later calls skip straight to the
        // reference, so AddSchema is not repeated for the same type.
        if (!context.JsonSchemaResolver.HasSchema(MappedType, false))
        {
            var mappedSchema = new JsonSchema
            {
                Description = "Describes the allowed value of variables" +
                              "If it is using another scheme (e.g. schema.org) use " +
                              "the official name as a base name and combine it " +
                              "with an URL like https://umati.org/120/int mapping a namespace/scheme to the official namespace or scheme " +
                              "domain. The suffix is the native type as a string.",
                Example = new TypeArrayPair<string, bool>(
                    CodabixTypeCode.Int32.ToString().ToLowerInvariant(),
                    true)
            };
                
            mappedSchema.Type = JsonObjectType.Object;
            
            var baseTypeSchema = new JsonSchemaProperty
            {
                Reference = context.JsonSchemaResolver.GetSchema(typeof(CodabixTypeCode), false)
            };
            
            var arraySchema = new JsonSchemaProperty
            {
                Type = JsonObjectType.Boolean,
                Default = false
            };
            
            mappedSchema.Properties.Add("type", baseTypeSchema);
            mappedSchema.Properties.Add("array", arraySchema);
            // Only "type" is required; "array" may be left out and then falls back to its default
            // of false.
            mappedSchema.RequiredProperties.Add("type");
            
            // Registered with the same false flag that HasSchema and GetSchema use, so both later
            // lookups find it.
            context.JsonSchemaResolver.AddSchema(MappedType, false, mappedSchema);
        }

        // The passed schema holds only a reference to the shared object schema, never its own copy
        // of it.
        schema.Reference = context.JsonSchemaResolver.GetSchema(MappedType, false);
    }
}
