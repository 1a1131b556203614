using System;
using System.Collections;

namespace Codabix
{
    /// <summary>
    /// An immutable value of a node: the raw value, its type (null when the node's type applies), its status and its timestamp.
    /// </summary>
    public class CodabixNodeValue
    {
        public CodabixNodeValue(object? value)
            : this(value, null, default, DateTime.UtcNow)
        {
        }

        public CodabixNodeValue(object? value, CodabixNodeValueStatus status)
            : this(value, null, status, DateTime.UtcNow)
        {
        }

        public CodabixNodeValue(object? value, DateTime timestamp)
            : this(value, null, default, timestamp)
        {
        }

        public CodabixNodeValue(object? value, CodabixNodeValueStatusCode statusCode, DateTime timestamp)
            : this(value, null, new CodabixNodeValueStatus(statusCode, null), timestamp)
        {
        }

        public CodabixNodeValue(object? value, CodabixType? valueType, CodabixNodeValueStatus status, DateTime timestamp)
        {
            this.Value = value;
            this.ValueType = valueType;
            this.Status = status;
            this.Timestamp = timestamp;
        }

        [Obsolete]
        public CodabixNodeValue(object? value, CodabixType? valueType, CodabixNodeValueCategory category, CodabixNodeValueStatus status, DateTime timestamp)
            : this(value, valueType, status, timestamp)
        {
            this.Category = category;
        }

        public object? Value { get; }

        public CodabixType? ValueType { get; }

        public CodabixNodeValueStatus Status { get; }

        public DateTime Timestamp { get; }

        [Obsolete]
        public CodabixNodeValueCategory Category { get; }

        /// <summary>
        /// Returns the value as <typeparamref name="T"/>, or <paramref name="defaultValue"/> if it is null or of another type.
        /// </summary>
        public T As<T>(T defaultValue) => this.Value is T value ? value : defaultValue;

        /// <summary>
        /// Compares two raw values (arrays and blobs by their elements).
        /// </summary>
        public static bool AreCoreNodeValuesEqual(object? value1, object? value2)
        {
            if (value1 is IStructuralEquatable structural)
                return structural.Equals(value2, StructuralComparisons.StructuralEqualityComparer);

            return Equals(value1, value2);
        }

        /// <summary>
        /// Compares the raw values and the statuses of two node values.
        /// </summary>
        public static bool AreNodeValuesEqual(CodabixNodeValue? value1, CodabixNodeValue? value2)
        {
            if (value1 is null || value2 is null)
                return value1 is null && value2 is null;

            return AreCoreNodeValuesEqual(value1.Value, value2.Value) && value1.Status == value2.Status;
        }

        public override string ToString() => $"{this.Value} ({this.Status}, {this.Timestamp:O})";
    }

    /// <summary>
    /// Provides information about a changed value of a <see cref="ICodabixNode"/>.
    /// </summary>
    public class CodabixNodeValueChangedEventArgs : EventArgs
    {
        public CodabixNodeValueChangedEventArgs(ICodabixNodeLock nodeLock, CodabixNodeValue? oldValue, CodabixNodeValue? newValue, bool isValueChanged)
        {
            this.NodeLock = nodeLock;
            this.OldValue = oldValue;
            this.NewValue = newValue;
            this.IsValueChanged = isValueChanged;
        }

        /// <summary>
        /// Gets the node lock of the changed <see cref="ICodabixNode"/> object.
        /// </summary>
        public ICodabixNodeLock NodeLock { get; }

        public CodabixNodeValue? OldValue { get; }

        public CodabixNodeValue? NewValue { get; }

        /// <summary>
        /// Gets whether the raw value or its status changed (false when only the timestamp was renewed).
        /// </summary>
        public bool IsValueChanged { get; }
    }
}
