namespace Lorvirix.Configuration;

/// <summary>
/// Represents an attribute that is applied to a property to indicate
/// that the default value for that property is the specified value.
/// </summary>
/// <remarks>
/// This value should be used to indicate the value <see cref="OptionalArgumentValueAttribute"/>
/// can be constructed with when no corresponding argument has been configured.
/// </remarks>
[AttributeUsage(AttributeTargets.Property)]
public sealed class OptionalArgumentValueAttribute
    : Attribute
{
    private readonly object value;

    /// <summary>
    /// Initializes a new instance of the <see cref="OptionalArgumentValueAttribute"/> class.
    /// </summary>
    public OptionalArgumentValueAttribute(object value)
    {
        // Stored unchanged, including null; this is the fallback for when no corresponding
        // argument is configured, unlike the semantic default.
        this.value = value;
    }

    /// <summary>
    /// Gets the semantic default value.
    /// </summary>
    public object Value =>
        value;
}
