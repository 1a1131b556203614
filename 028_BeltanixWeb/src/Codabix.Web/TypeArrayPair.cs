namespace Codabix.Web;

/// <summary>
/// A base type and whether it is an array, as the OpenAPI example of a type (see BeltanixTypeTypeMapper).
/// </summary>
public sealed class TypeArrayPair<TBaseType, TIsArray>
{
    public TypeArrayPair(TBaseType baseType, TIsArray isArray)
    {
        BaseType = baseType;
        IsArray = isArray;
    }

    public TBaseType BaseType { get; }

    public TIsArray IsArray { get; }
}
