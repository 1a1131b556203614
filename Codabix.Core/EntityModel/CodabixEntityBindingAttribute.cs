using System;
using System.Diagnostics;

namespace Codabix.EntityModel;

/// <summary>
/// Specifies the general <see cref="CodabixEntityBindingMode"/> of an <see cref="ICodabixEntity"/>.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Property,
    AllowMultiple = false, Inherited = true)]
public class CodabixEntityBindingAttribute : Attribute
{
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private CodabixEntityBindingMode mode;

    /// <summary>
    /// Initializes a new instance of the <see cref="CodabixEntityBindingAttribute"/> class.
    /// </summary>
    /// <param name="mode">The <see cref="CodabixEntityBindingMode"/> to set.</param>
    public CodabixEntityBindingAttribute(CodabixEntityBindingMode mode)
    {
        // The mode can be given only here and has no setter, so every usage must state it and it
        // never changes afterwards.
        this.mode = mode;
    }

    /// <summary>
    /// Gets the <see cref="CodabixEntityBindingMode"/> of the specified <see cref="ICodabixEntity"/>.
    /// </summary>
    public CodabixEntityBindingMode Mode
    {
        // Inherited = true, so derived classes and overriding properties report the base
        // declaration's mode unless they apply their own.
        get => this.mode;
    }
}
