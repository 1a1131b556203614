namespace Codabix.Web;

/// <summary>
/// A base type and whether it is an array, as the OpenAPI example of a type (see BeltanixTypeTypeMapper; named as CodabixTypeJsonConverter reads and writes them).
/// </summary>
public sealed class TypeArrayPair<TBaseType, TIsArray>
{
    public TypeArrayPair(TBaseType baseType, TIsArray isArray)
    {
        Type = baseType;
        Array = isArray;
    }

    public TBaseType Type { get; }

    public TIsArray Array { get; }
}
