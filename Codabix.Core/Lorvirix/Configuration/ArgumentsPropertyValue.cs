namespace Lorvirix.Configuration;

/// <summary>
/// Represents the value associated with a <see cref="ArgumentsProperty"/>.
/// </summary>
public class ArgumentsPropertyValue
{
    private readonly string argument;
    private readonly bool isDefaultUsage;
    private readonly ArgumentsProperty property;
    private readonly object value;

    internal ArgumentsPropertyValue(ArgumentsProperty property, object value, string argument, bool isDefaultUsage)
    {
        // Only the property is checked; value and argument are stored unchanged and may be null.
        Guard.DenyNull(property, nameof(property));
        this.property = property;
        this.value = value;
        this.argument = argument;
        // The default-usage flag is reported as the caller gives it and is independent of whether
        // value matches the property's default.
        this.isDefaultUsage = isDefaultUsage;
    }

    /// <summary>
    /// Gets the argument for the property.
    /// </summary>
    public string Argument =>
        argument;

    /// <summary>
    /// Gets a value indicating whether the current property
    /// value is the default for the associated <see cref="Property"/>.
    /// </summary>
    public bool IsDefault =>
        property.DefaultValue == value;

    /// <summary>
    /// Gets a value indicating whether the current property
    /// value was constructed using a default configured value.
    /// </summary>
    public bool IsDefaultUsage =>
        isDefaultUsage;

    /// <summary>
    /// Gets the property.
    /// </summary>
    public ArgumentsProperty Property =>
        property;

    /// <summary>
    /// Gets the value.
    /// </summary>
    public object Value =>
        value;
}
