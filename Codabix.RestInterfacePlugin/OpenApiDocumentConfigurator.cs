/*
 * Configures NSwag's OpenAPI document generator with OpenAPI 3 schemas with examples, a title and
 * version, and a JWT scheme read from the Authorization header. It also sets Newtonsoft serializer
 * settings so the schemas show camelCase property names and enums as strings.
 */
using Codabix.Web;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;
using NJsonSchema.Generation.TypeMappers;
using NJsonSchema.NewtonsoftJson.Generation;
using NSwag;
using NSwag.Generation.AspNetCore;
using NSwag.Generation.Processors.Security;
using System.Linq;

namespace Codabix.RestInterfacePlugin
{
    internal static class OpenApiDocumentConfigurator
    {
        const string JwtSecuritySchemeName = "JWT";

        public static void Configure(AspNetCoreOpenApiDocumentGeneratorSettings configure)
        {
            // The schema settings object is replaced first because the later cast assumes the
            // Newtonsoft type and the type mappers must be added to this final instance.
            configure.SchemaSettings = new NewtonsoftJsonSchemaGeneratorSettings { SchemaType = NJsonSchema.SchemaType.OpenApi3, GenerateExamples = true };
            configure.Title = "REST-Interface API";
            configure.Version = "v1";

            // No scopes are listed for an API-key scheme; clients must type the "Bearer " prefix
            // themselves, as the description tells them.
            configure.AddSecurity(JwtSecuritySchemeName, Enumerable.Empty<string>(),
                new OpenApiSecurityScheme
                {
                    Type = OpenApiSecuritySchemeType.ApiKey,
                    Name = "Authorization",
                    In = OpenApiSecurityApiKeyLocation.Header,
                    Description = "Copy 'Bearer ' + valid JWT token into field"
                });

            // Uses the same scheme name as the registration above, so operations get the JWT
            // requirement attached.
            configure.OperationProcessors.Add(new AspNetCoreOperationSecurityScopeProcessor(JwtSecuritySchemeName));

            ((NewtonsoftJsonSchemaGeneratorSettings)configure.SchemaSettings).SerializerSettings = new JsonSerializerSettings()
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                Converters = new System.Collections.Generic.List<JsonConverter>()
                {
                    new StringEnumConverter(new CamelCaseNamingStrategy() { OverrideSpecifiedNames = false }, true)
                }
            };

            // Each mapper from TypeMappers.CreateAll is added to the settings instance assigned
            // above.
            foreach (ITypeMapper typeMapper in TypeMappers.CreateAll())
            {
                configure.SchemaSettings.TypeMappers.Add(typeMapper);
            }
        }
    }
}
