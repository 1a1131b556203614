using System;
using System.ComponentModel;
using System.Diagnostics;

namespace Codabix.EntityModel;

/// <summary>
/// Specifies how an entity element will be inherited.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Parameter | AttributeTargets.ReturnValue,
    AllowMultiple = false, Inherited = true)]
public class CodabixEntityAttribute : Attribute
{
    /// <summary>
    /// Backing fields are hidden from the debugger so only the public properties show when an
    /// instance is inspected.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private object? defaultValue;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string? description;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string? displayName;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool exclude;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CodabixEntityKeyType? keyType;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private string? name;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int order;

    public CodabixEntityAttribute()
    {
        // Order reads -1 until a usage sets it, so an explicit 0 differs from the unset default.
        this.order = -1;
    }

    /// <summary>
    /// Gets or sets the default value of the <see cref="ICodabixEntity"/>.
    /// </summary>
    public object? DefaultValue
    {
        get => this.defaultValue;
        set => this.defaultValue = value;
    }

    /// <summary>
    /// Gets or sets the description of the <see cref="ICodabixEntity"/>.
    /// </summary>
    public string? Description
    {
        get => this.description;
        set => this.description = value;
    }

    /// <summary>
    /// Gets or sets the display name of the <see cref="ICodabixEntity"/>.
    /// </summary>
    public string? DisplayName
    {
        get => this.displayName;
        set => this.displayName = value;
    }

    /// <summary>
    /// Gets or sets value indicating whether the <see cref="ICodabixEntity"/> is excluded from inheritance.
    /// </summary>
    public bool Exclude
    {
        get => this.exclude;
        set => this.exclude = value;
    }

    /// <summary>
    /// Gets or sets the <see cref="CodabixEntityKeyType"/> of the key of the <see cref="ICodabixEntity"/>.
    /// </summary>
    public CodabixEntityKeyType KeyType
    {
        // If no key type was ever assigned, this returns the enum's zero value. Use KeyTypeValue
        // to tell "unset" from an explicit zero.
        get => this.KeyTypeValue.GetValueOrDefault();
        set => this.KeyTypeValue = value;
    }

    /// <summary>
    /// Attribute named arguments cannot be nullable, so usages set KeyType. This null-aware view is
    /// read-only from outside.
    /// </summary>
    public CodabixEntityKeyType? KeyTypeValue
    {
        get => this.keyType;
        private set => this.keyType = value;
    }

    /// <summary>
    /// Gets or sets the explicit name of the <see cref="ICodabixEntity"/>.
    /// </summary>
    public string? Name
    {
        get => this.name;
        set => this.name = value;
    }

    /// <summary>
    /// Gets or sets the order of occurence when the <see cref="ICodabixEntity"/> will be inherited.
    /// </summary>
    public int Order
    {
        get => this.order;
        set => this.order = value;
    }
}
