using System;
using System.Diagnostics;
using System.Reflection;

namespace Lorvirix.ComponentModel
{
    /// <summary>
    /// Represents an instance of <see cref="System.Enum"/> with additional information.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class EnumMember<T>
        where T : new()
    {
        /// <summary>
        /// Contains the field this instance symbolizes.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private FieldInfo field;

        /// <summary>
        /// Contains the name of the member.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string name;

        /// <summary>
        /// Contains the value of the member.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private T value;

        /// <summary>
        /// Initializes a new instance of <see cref="EnumMember{T}"/> that uses the specified field.
        /// </summary>
        /// <param name="field">The field to use.</param>
        protected internal EnumMember(FieldInfo field)
        {
            Guard.DenyNull(field, nameof(field));

            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException("The type must be an enum-type.");
            }

            this.field = field;
            // Enum members are static fields, so GetValue ignores the instance passed to it; new
            // T() only fills the required argument.
            this.value = (T)field.GetValue(new T())!;

            var attribute = field.GetCustomAttribute<EnumMemberNameAttribute>();
            if (attribute != null)
            {
                // If this yields null, the statement below falls back to the field name.
                this.name = attribute.Name.TrimToNull();
            }

            // Name is therefore never null, whether or not the attribute is present.
            this.name ??= field.Name;
        }

        /// <summary>
        /// Gets a <see cref="FieldInfo"/> that represents the wrapped enum.
        /// </summary>
        public FieldInfo Field
        {
            get => this.field;
        }

        /// <summary>
        /// Gets a fully qualified name for the member.
        /// </summary>
        public virtual string FullName
        {
            // For a member Red of an enum Color without the attribute, this gives "Color.Red";
            // only the simple type name is used, no namespace.
            get => $"{typeof(T).Name}.{this.Name}";
        }

        /// <summary>
        /// Gets a name for the member.
        /// </summary>
        public virtual string Name
        {
            get => this.name;
        }

        /// <summary>
        /// Gets the <see cref="System.Enum"/> value this instance wraps around.
        /// </summary>
        public T Value
        {
            get => this.value;
        }

        /// <summary>
        /// Finds the corresponding <see cref="EnumMember{T}"/> object for an enum value.
        /// </summary>
        /// <param name="value">The value to find.</param>
        /// <returns>The symbolized instance.</returns>
        /// <exception cref="ArgumentException">When <typeparamref name="T"/> is not an enum-type.</exception>
        public static EnumMember<T>? Of(T value)
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException($"The type '{typeof(T).Name}' is not an enum-type.");
            }

            FieldInfo[] fields = typeof(T).GetFields();

            foreach (var field in fields)
            {
                // Skips the enum's instance field that holds the underlying integral value, since
                // its type is not the enum.
                if (field.FieldType.IsEnum)
                {
                    // When several members share a value, the first matching field returned by
                    // GetFields wins, and reflection does not promise an order.
                    if (object.Equals((T)field.GetValue(new T())!, value))
                    {
                        // A new instance is built on every call; results are not cached.
                        return new EnumMember<T>(field);
                    }
                }
            }

            // Reached for values that name no single member, such as a number cast to the enum.
            return null;
        }
    }
}
