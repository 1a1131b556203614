using System;
using System.Linq;

namespace Codabix
{
    /// <summary>
    /// Defines names of available node properties. The interface <see cref="ICodabixNode"/> defines those available
    /// as read-only properties.
    /// </summary>
    public static class CodabixNodePropertyNames
    {
        /// <summary>
        /// The description of this object.
        /// </summary>
        public const string Description = nameof(Description);
        /// <summary>
        /// The display name of this object.
        /// </summary>
        public const string DisplayName = nameof(DisplayName);
        /// <summary>
        /// The storage data format of this object's value.
        /// </summary>
        public const string Format = nameof(Format);
        /// <summary>
        /// The history storage interval of this object's value.
        /// </summary>
        public const string HistoryInterval = nameof(HistoryInterval);
        /// <summary>
        /// The history storage options of this object's value.
        /// </summary>
        public const string HistoryOptions = nameof(HistoryOptions);
        /// <summary>
        /// The history storage resolution of this object's value.
        /// </summary>
        public const string HistoryResolution = nameof(HistoryResolution);
        /// <summary>
        /// The hysteresis interval of this object's value.
        /// </summary>
        public const string Hysteresis = nameof(Hysteresis);
        /// <summary>
        /// The unqiue identifier of this object.
        /// </summary>
        public const string Identifier = nameof(Identifier);
        /// <summary>
        /// Determines if the this object is currently detached. If true, then the setter of the value is disabled.
        /// </summary>
        public const string IsDetached = nameof(IsDetached);
        /// <summary>
        /// The location of this object. If the <see cref="Path"/> is <c>null</c> this is the <see cref="Name"/>
        /// otherwise a string representation of the <see cref="Path"/>.
        /// </summary>
        public const string Location = nameof(Location);
        /// <summary>
        /// The minimum allowed value of this object's <see cref="ICodabixNode.Value"/>.
        /// If the value exceeds the range [MinValue;MaxValue], setter returns with <see cref="CodabixNodeOperationResult.OutOfRange"/>.
        /// </summary>
        public const string MinValue = nameof(MinValue);
        /// <summary>
        /// The maximum allowed value of this object's <see cref="ICodabixNode.Value"/>.
        /// If the value exceeds the range [MinValue;MaxValue], setter returns with <see cref="CodabixNodeOperationResult.OutOfRange"/>.
        /// </summary>
        public const string MaxValue = nameof(MaxValue);
        /// <summary>
        /// Before clearing this object's <see cref="ICodabixNode.Value"/>, this is the number of milliseconds that the value will be retained and used.
        /// </summary>
        public const string MaxValueAge = nameof(MaxValueAge);
        /// <summary>
        /// The name of this object.
        /// </summary>
        public const string Name = nameof(Name);
        /// <summary>
        /// Fine-grained access control for invoking an node operation.
        /// </summary>
        public const string OperationAccess = nameof(OperationAccess);
        /// <summary>
        /// The parent node of this object.
        /// </summary>
        public const string Parent = nameof(Parent);
        /// <summary>
        /// The node path of this object. If this is <c>null</c> the <see cref="Name"/> is the location of this object.
        /// </summary>
        public const string Path = nameof(Path);
        /// <summary>
        /// One of <see cref="CodabixNodePathType"/>.
        /// </summary>
        public const string PathType = nameof(PathType);
        /// <summary>
        /// Fine-grained access control for getter of reading from this object's <see cref="ICodabixNode.Value"/>.
        /// </summary>
        public const string ReadPropertyAccess = nameof(ReadPropertyAccess);
        /// <summary>
        /// One of <see cref="CodabixNodeType"/>.
        /// </summary>
        public const string RealType = nameof(RealType);
        /// <summary>
        /// One of <see cref="CodabixValueType"/>.
        /// </summary>
        public const string RealValueType = nameof(RealValueType);
        /// <summary>
        /// The scaling factor of this object that will be applied to the value when reading/writing.
        /// </summary>
        public const string ScalingFactor = nameof(ScalingFactor);
        /// <summary>
        /// The scaling offset of this object that will be applied to the value when reading/writing.
        /// </summary>
        public const string ScalingOffset = nameof(ScalingOffset);
        /// <summary>
        /// Any token that is stored with this object.
        /// </summary>
        public const string Token = nameof(Token);
        /// <summary>
        /// One of <see cref="CodabixNodeType"/>.
        /// </summary>
        public const string Type = nameof(Type);
        /// <summary>
        /// The measurement unit of this object.
        /// </summary>
        public const string Unit = nameof(Unit);
        /// <summary>
        /// The data type of this object's value.
        /// </summary>
        public const string ValueType = nameof(ValueType);
        /// <summary>
        /// If this object is a virtual link, this is the <see cref="CodabixNodePath"/> of the link destination.
        /// </summary>
        public const string VirtualLinkDestination = nameof(VirtualLinkDestination);
        /// <summary>
        /// Fine-grained access control for setter of writing into this object's <see cref="ICodabixNode.Value"/>.
        /// </summary>
        public const string WritePropertyAccess = nameof(WritePropertyAccess);

        /// <summary>
        /// These are parallel arrays: keys[i] is the enum name of values[i]. Enum.GetNames and
        /// Enum.GetValues both order members by underlying value, so the indices line up, and the
        /// lookups below rely on that.
        /// </summary>
        private static readonly string[] keys;
        private static readonly CodabixNodeProperty[] values;

        /// <summary>
        /// Both arrays come from the CodabixNodeProperty enum, not from the constants above. A
        /// constant with no matching enum member is never returned by GetNames and never accepted
        /// by GetValue or IsNodeProperty.
        /// </summary>
        static CodabixNodePropertyNames()
        {
            keys = Enum.GetNames<CodabixNodeProperty>();
            // GetValue returns values[i] for the first keys[i] that matches.
            values = Enum.GetValues<CodabixNodeProperty>();
        }

        /// <summary>
        /// Gets all available node properties.
        /// </summary>
        /// <returns>The array of available node properties.</returns>
        public static string[] GetNames()
        {
            var count = keys.Length;
            var result = new string[count];
            // A copy is returned so that callers cannot change the shared keys array and corrupt
            // later lookups.
            Array.Copy(keys, result, count);
            return result;
        }

        /// <summary>
        /// Gets the node property by string.
        /// </summary>
        /// <param name="propertyName">The raw <see cref="string"/> representation of the requested property.</param>
        /// <returns>The parsed node property if the input is valid. <c>null</c> otherwise.</returns>
        public static CodabixNodeProperty? GetValue(string? propertyName)
        {
            // Null and empty both yield null before any scan.
            if (string.IsNullOrEmpty(propertyName))
                return null;

            for (var i = 0; i < keys.Length; ++i)
            {
                // Ordinal comparison is exact and case-sensitive, so a name differing only in case
                // returns null. The scan is linear in the number of enum names.
                if (String.Equals(keys[i], propertyName, StringComparison.Ordinal))
                    return values[i];
            }

            return null;
        }

        /// <summary>
        /// Determines if the input is a valid node property.
        /// </summary>
        /// <param name="propertyName">The input to check against the available node properties.</param>
        /// <returns><b>True</b> if the input is the name of an existing node property <b>False</b> otherwise.</returns>
        public static bool IsNodeProperty(string? propertyName)
        {
            // Same rules as GetValue: null or empty is false, and the match below is ordinal, so
            // IsNodeProperty(x) is true exactly when GetValue(x) is not null.
            if (string.IsNullOrEmpty(propertyName))
                return false;

            for (var i = 0; i < keys.Length; ++i)
            {
                if (String.Equals(keys[i], propertyName, StringComparison.Ordinal))
                    return true;
            }

            return false;
        }
    }
}
