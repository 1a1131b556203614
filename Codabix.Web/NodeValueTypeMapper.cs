/*
 * Supplies a hand-built JSON schema for NodeValue to NJsonSchema's generator. It first ensures the
 * status schema exists, then registers one shared NodeValue schema in the resolver. That schema
 * has four camel-cased properties, of which only value is required. Finally, every requested
 * schema is pointed at the shared definition by reference.
 */
using System;
using NJsonSchema;

namespace Codabix.Web;

public class NodeValueTypeMapper : CustomTypeMapper<NodeValue>
{
   public override void GenerateSchema(JsonSchema schema, NJsonSchema.Generation.TypeMappers.TypeMapperContext context)
   {
      // Runs first because the status property built below references the status schema taken from
      // the resolver.
      CreateAndAddDefaultSchema<CodabixNodeValueStatus>(schema, context);

      // The check keeps repeated mappings from registering the schema twice. The reference at the
      // end is still set on every call.
      if (!context.JsonSchemaResolver.HasSchema(MappedType, false))
      {
         var nodeValueJsonSchema = new JsonSchema
         {
            Description = "Quality: Indicates the reliability of the value. Timestamp: Indicates the time relatetd to the value."
         };

         // DateTime.UtcNow is evaluated when the schema is built, so the example shows the
         // generation time.
         nodeValueJsonSchema.Example = new
         {
            Value = 541,
            ValueType = new { TypeCode = CodabixTypeCode.Int32.ToString().ToLowerInvariant() },
            Timestamp = DateTime.UtcNow,
            Status = new { Code = CodabixNodeValueStatusCode.Unknown.ToString().ToLowerInvariant() }
         };

         nodeValueJsonSchema.Type = JsonObjectType.Object;

         var statusJsonSchema = new JsonSchemaProperty() { Reference = context.JsonSchemaResolver.GetSchema(typeof(CodabixNodeValueStatus), false) };
         var timestampJsonSchema = new JsonSchemaProperty() { Type = JsonObjectType.String, Format = "date-time" };
         var valueTypesJsonSchema = new JsonSchemaProperty() { Reference = context.JsonSchemaResolver.GetSchema(typeof(CodabixType), false) };

         // The value property is left without a type, so the schema accepts any JSON value there.
         var valueJsonSchema = new JsonSchemaProperty();

         nodeValueJsonSchema.Properties.Add(nameof(NodeValue.Value).ToCamelCase(), valueJsonSchema);
         nodeValueJsonSchema.Properties.Add(nameof(NodeValue.Timestamp).ToCamelCase(), timestampJsonSchema);
         nodeValueJsonSchema.Properties.Add(nameof(NodeValue.Status).ToCamelCase(), statusJsonSchema);
         nodeValueJsonSchema.Properties.Add(nameof(NodeValue.ValueType).ToCamelCase(), valueTypesJsonSchema);

         nodeValueJsonSchema.RequiredProperties.Add(nameof(NodeValue.Value).ToCamelCase());

         context.JsonSchemaResolver.AddSchema(MappedType, false, nodeValueJsonSchema);
      }

      schema.Reference = context.JsonSchemaResolver.GetSchema(MappedType, false);
   }
}
