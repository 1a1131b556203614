/*
 * Sets the shared System.Text.Json options: camelCase property and dictionary-key names,
 * acceptance of trailing commas and of any name casing, and every converter found in this
 * assembly. The MVC overload forwards here.
 */
using Microsoft.AspNetCore.Mvc;
using System.Text.Json;
using System.Text.Json.Serialization;
using JsonOptions = Microsoft.AspNetCore.Mvc.JsonOptions;

namespace Codabix.Web;

public class JsonOptionConfigurator
{
    public static void Configure(JsonOptions options)
    {
        Configure(options.JsonSerializerOptions);
    }

    public static void Configure(JsonSerializerOptions options)
    {
        options.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
        options.DictionaryKeyPolicy = JsonNamingPolicy.CamelCase;
        options.AllowTrailingCommas = true;
        options.PropertyNameCaseInsensitive = true;
            
        foreach (var converter in JsonConverters.CreateAll())
        {
            options.Converters.Add(converter);
        }
        // This converter is added last, so the assembly's converters take precedence for the types
        // they handle. The false argument rejects enum values given as numbers.
        options.Converters.Add(new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, false));
    }
}
