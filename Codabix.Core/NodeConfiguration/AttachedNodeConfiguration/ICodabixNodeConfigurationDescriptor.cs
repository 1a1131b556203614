using System.Collections.Generic;

namespace Codabix.NodeConfiguration.AttachedNodeConfiguration
{
    /// <summary>
    /// DefaultValue is typed object, so it may be null or a boxed value. EnumValues is an
    /// IReadOnlyList, so callers can count and index it but cannot change it through this
    /// interface.
    /// </summary>
    public interface ICodabixNodeConfigurationDescriptor
    {
        /// <summary>
        /// Gets the display name of the value.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets the group of the value.
        /// </summary>
        string Group { get; }

        /// <summary>
        /// Gets the identifier of the value.
        /// </summary>
        CodabixNodePath NodePath { get; }

        /// <summary>
        /// Gets the value type of the value.
        /// </summary>
        CodabixNodeConfigurationType ConfigurationType { get; }

        /// <summary>
        /// Gets the enum values of the value.
        /// </summary>
        IReadOnlyList<CodabixNodeConfigurationEnumValue> EnumValues { get; }

        /// <summary>
        /// Gets the default value of the value.
        /// </summary>
        object DefaultValue { get; }
    }
}
