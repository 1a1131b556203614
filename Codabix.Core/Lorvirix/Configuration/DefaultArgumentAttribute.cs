using System;

namespace Lorvirix.Configuration
{
    /// <summary>
    /// Marks the property that takes an argument passed without an argument name (see <see cref="ArgumentsProperty.IsDefault"/>).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class DefaultArgumentAttribute : Attribute
    {
    }
}
