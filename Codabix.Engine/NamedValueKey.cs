/*
 * Pairs a required name and type with unchecked metadata and a mutable value. It prints as name =
 * value, for example "Speed = 12"; a null value prints as "Speed = ".
 */
using System;
using Lorvirix;

internal sealed partial class NamedValueKey : IDynamicAccessor
{
    private readonly string name;
    private readonly Type type;
    private readonly MetadataAttribute metadata;
    private object value;

    public NamedValueKey(string name, Type type, MetadataAttribute metadata)
    {
        Guard.DenyNull(name);
        Guard.DenyNull(type);

        this.name = name;
        this.type = type;
        this.metadata = metadata;
    }

    public override string ToString()
    {
        return $"{this.name} = {this.value}";
    }
}
