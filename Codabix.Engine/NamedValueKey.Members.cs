using System;

/// <summary>A virtual property of a configuration object: a named value with its field description.</summary>
internal sealed partial class NamedValueKey : IConfigFieldAccessor
{
    public string Name => this.name;

    public Type GetValueType() => this.type;

    public string GetName() => this.name;

    /// <summary>Gets the field description; a virtual property is read and written under its name.</summary>
    public MetadataAttribute GetMetadata()
    {
        this.metadata.Key ??= this.name;
        this.metadata.Name ??= this.name;
        this.metadata.DataType ??= ConfigRecordLoader.GetDataTypeName(this.type);
        return this.metadata;
    }

    /// <summary>Gets the value (the target is not used: the value belongs to the property).</summary>
    public object Invoke(object target) => this.value;

    public void Invoke(object target, object value) => this.value = value;
}
