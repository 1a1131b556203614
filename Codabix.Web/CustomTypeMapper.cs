/*
 * Base class for NJsonSchema type mappers that make T appear in generated schemas as a reference
 * to one shared definition. GenerateSchema registers T's schema with the resolver the first time
 * it is needed, then points the schema being built at it. Subclasses can override CreateSchema to
 * change how that definition is produced. CreateAndAddDefaultSchema lets subclasses register a
 * plain generated schema for another type, optionally using temporary serializer settings.
 */
using System;
using NJsonSchema;
using NJsonSchema.Generation;
using NJsonSchema.Generation.TypeMappers;
using Newtonsoft.Json;

namespace Codabix.Web
{
    public abstract class CustomTypeMapper<T> : ITypeMapper
    {
        public Type MappedType
        {
            get { return typeof(T); }
        }

        public bool UseReference
        {
            // Returning true makes mapped schemas refer to the shared definition instead of being
            // inlined.
            get { return true; }
        }

        public virtual JsonSchema CreateSchema(JsonSchemaGeneratorSettings generatorSettings = null)
        {
            // When no settings are given, generation falls back to NJsonSchema's defaults.
            return generatorSettings != null
                ? JsonSchema.FromType<T>(generatorSettings)
                : JsonSchema.FromType<T>();
        }

        public virtual void GenerateSchema(JsonSchema schema, TypeMapperContext context)
        {
            // The HasSchema check means repeated mappings of T share one registered definition.
            if (!context.JsonSchemaResolver.HasSchema(MappedType, false))
            {
                context.JsonSchemaResolver.AddSchema(MappedType, false, CreateSchema(context.JsonSchemaGenerator.Settings));
            }
            schema.Reference = context.JsonSchemaResolver.GetSchema(MappedType, false);
        }

        protected static void CreateAndAddDefaultSchema<TType>(JsonSchema schema, TypeMapperContext context,
            JsonSerializerSettings serializerSettings = null)
        {
            if (!context.JsonSchemaResolver.HasSchema(typeof(TType), false))
            {
                var settings = context.JsonSchemaGenerator.Settings;
                JsonSerializerSettings previousSerializerSettings = null;
                if (serializerSettings != null)
                {
                    // The cast requires Newtonsoft-based generator settings; any other settings
                    // type throws InvalidCastException here.
                    previousSerializerSettings = ((NJsonSchema.NewtonsoftJson.Generation.NewtonsoftJsonSchemaGeneratorSettings)settings).SerializerSettings;
                    ((NJsonSchema.NewtonsoftJson.Generation.NewtonsoftJsonSchemaGeneratorSettings)settings).SerializerSettings = serializerSettings;
                }
                JsonSchema jsonSchema;
                try
                {
                    jsonSchema = JsonSchema.FromType<TType>(settings);
                }
                finally
                {
                    // Runs even if generation throws, restoring the previous serializer settings
                    // so the shared settings object is not left altered for later types.
                    if (serializerSettings != null)
                    {
                        ((NJsonSchema.NewtonsoftJson.Generation.NewtonsoftJsonSchemaGeneratorSettings)settings).SerializerSettings = previousSerializerSettings;
                    }
                }
                jsonSchema.Title = null; // do not override type name of composed schema
                context.JsonSchemaResolver.AddSchema(typeof(TType), false, jsonSchema);
            }
        }
    }
}
