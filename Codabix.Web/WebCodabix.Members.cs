using System;
using System.Collections.Generic;
using System.Text.Json;
using Codabix;
using Codabix.Web;
using Umbrella.DataAnnotations;

// Members of the classes in WebCodabix.cs that their callers use beside the ones declared there.

sealed partial class TypeMappingAttribute
{
    /// <summary>
    /// The derived class this mapping stands for.
    /// </summary>
    internal System.Type MappedType => _type;

    /// <summary>
    /// The discriminator value ("type" in JSON) of the derived class.
    /// </summary>
    internal string GetDiscriminatorValue() => _discriminatorValue;
}

sealed partial class OperatorValidationAttribute
{
    /// <summary>
    /// The property applies (and may be set) only while the dependent property equals <paramref name="value"/>.
    /// </summary>
    public OperatorValidationAttribute(string dependentProperty, object value, System.Type enumType = null)
        : this(dependentProperty, Operator.EqualTo, value, enumType)
    {
    }

    /// <summary>
    /// Returns whether the property applies to the object whose dependent property has <paramref name="dependentValue"/>,
    /// i.e. whether it is written out.
    /// </summary>
    public bool ShouldSerialize(object dependentValue) => Specification.IsValid(dependentValue, Value);

    /// <inheritdoc cref="ShouldSerialize(object)"/>
    public bool Evaluate(object dependentValue) => ShouldSerialize(dependentValue);
}

sealed partial class CodabixNodeHistoryOptionsConverter
{
    /// <summary>
    /// Parses one flag name of the '|' separated list (given with a leading '_').
    /// </summary>
    private static CodabixNodeHistoryOptions ParseFlag(string flagString)
    {
        var name = flagString.TrimStart('_');
        if (Enum.TryParse(name, true, out CodabixNodeHistoryOptions flag) && !int.TryParse(name, out _))
            return flag;
        throw new FormatException($"Unknown history option '{name}'.");
    }
}

sealed partial class CodabixNodeTypeConverter
{
    private static string GetNodeTypeRequiredMessage() =>
        "The node type is required: one of 'folder', 'directory', 'method', 'file' or 'value'.";
}

internal sealed partial class RequiredIfDependentAttribute
{
    public RequiredIfDependentAttribute(string dependentProperty, Operator @operator, object dependentValue)
        : base(dependentProperty, @operator, dependentValue)
    {
    }

    /// <summary>
    /// Required when the dependent property (of the enum type <paramref name="enumType"/>) equals <paramref name="dependentValue"/>.
    /// </summary>
    public RequiredIfDependentAttribute(string dependentProperty, CodabixNodeType dependentValue, System.Type enumType)
        : base(dependentProperty, Enum.ToObject(enumType, dependentValue))
    {
    }
}

/// <summary>
/// Names of members as they appear in JSON (camel case).
/// </summary>
internal static class JsonNaming
{
    public static string ToJsonName(string name) => JsonNamingPolicy.CamelCase.ConvertName(name);

    public static string ToCamelCase(this string value) => JsonNamingPolicy.CamelCase.ConvertName(value);

    public static string FirstCharToUpper(this string value) =>
        string.IsNullOrEmpty(value) ? value : char.ToUpperInvariant(value[0]) + value.Substring(1);

    public static string FirstCharToLower(this string value) =>
        string.IsNullOrEmpty(value) ? value : char.ToLowerInvariant(value[0]) + value.Substring(1);
}
