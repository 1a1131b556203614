/*
 * Uses reflection to create one instance of each JsonConverter subclass in this assembly, so a new
 * converter is picked up without being listed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace Codabix.Web;

public static class JsonConverters
{
    public static IEnumerable<JsonConverter> CreateAll() =>
        typeof(JsonConverters)
            .Assembly
            .GetTypes()
            .Where(t => t != typeof(JsonConverters) && t.IsSubclassOf(typeof(JsonConverter)))
            .Aggregate(new List<JsonConverter>(), (converters, type) =>
            {
                // Activator.CreateInstance builds each found type through its public parameterless
                // constructor.
                if (Activator.CreateInstance(type) is JsonConverter converter)
                {
                    converters.Add(converter);
                }

                return converters;
            });
}
