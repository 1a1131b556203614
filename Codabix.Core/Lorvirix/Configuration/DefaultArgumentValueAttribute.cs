namespace Lorvirix.Configuration;

/// <summary>
/// Represents an attribute that is applied to a property to indicate
/// that the default value for that property is the specified value.
/// </summary>
/// <remarks>
/// This value should be used to indicate the value <see cref="OptionalArgumentValueAttribute"/>
/// can be constructed with.
/// </remarks>
[AttributeUsage(AttributeTargets.Property)]
public sealed class DefaultArgumentValueAttribute
    : Attribute
{
    private readonly object value;

    /// <summary>
    /// Initializes a new instance of the <see cref="DefaultArgumentValueAttribute"/> class.
    /// </summary>
    public DefaultArgumentValueAttribute(object value)
    {
        // Stored unchanged, including null; attribute arguments must be compile-time constants,
        // typeof expressions or arrays of these.
        this.value = value;
    }

    /// <summary>
    /// Gets the semantic default value.
    /// </summary>
    public object Value =>
        value;
}
