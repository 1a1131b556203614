/*
 * Finds every type in this assembly whose direct base is a closed CustomTypeMapper<T> and creates
 * one instance of each through its parameterless constructor.
 */
using NJsonSchema.Generation.TypeMappers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Codabix.Web;

public static class TypeMappers
{
    public static IEnumerable<ITypeMapper> CreateAll()
    {
        var typeMappers = new List<ITypeMapper>();
        // Types deriving from it only indirectly are not picked up.
        var types = typeof(TypeMappers).Assembly.GetTypes()
            .Where(t => t.BaseType is { IsGenericType: true } && t.BaseType.GetGenericTypeDefinition() == typeof(CustomTypeMapper<>));
        foreach (var type in types)
        {
            typeMappers.Add((ITypeMapper)Activator.CreateInstance(type));
        }
        return typeMappers;
    }
}
