using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;

namespace Lorvirix.ComponentModel
{
    /// <summary>
    /// Provides additional information about an <see cref="System.Enum"/>.
    /// </summary>
    [DebuggerDisplay("{Name}")]
    public class Enum<T> : IEnumerable<T>
        where T : new()
    {
        /// <summary>
        /// Contains the members of the enum.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EnumMemberCollection<T> enumMembers;

        /// <summary>
        /// Contains the name of the enum.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string enumName;

        /// <summary>
        /// Initializes a new instance of <see cref="Enum{T}" />.
        /// </summary>
        /// <exception cref="ArgumentException">When <typeparamref name="T"/> is not an enum-type.</exception>
        public Enum()
        {
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException($"The type '{typeof(T).Name}' is not an enum-type.");
            }

            EnumMemberCollection<T> enumMembers = new EnumMemberCollection<T>();
            var values = new HashSet<object>();

            foreach (var field in typeof(T).GetFields())
            {
                if (field.FieldType.IsEnum && values.Add(field.GetValue(null)!))
                {
                    enumMembers.Add(field);
                }
            }

            this.enumMembers = enumMembers;
            this.enumName = typeof(T).Name;
        }

        /// <summary>
        /// Gets a collection of members of the enum.
        /// </summary>
        public EnumMemberCollection<T> Members
        {
            get => this.enumMembers;
        }

        /// <summary>
        /// Gets the name of the enum.
        /// </summary>
        public string Name
        {
            get => this.enumName;
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return new global::Codabix.Core.Utilities.Enumerator<T>(this);
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
