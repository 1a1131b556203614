using System;
using System.ComponentModel;

namespace Lorvirix.ComponentModel
{
    /// <summary>
    /// Represents a bindable collection of <see cref="EnumMember{T}"/> objects.
    /// </summary>
    /// <typeparam name="T">Specifies the type of the enum.</typeparam>
    public class EnumBindingList<T> : BindingList<EnumMember<T>>
        where T : new()
    {
        /// <summary>
        /// Creates a new instance of <see cref="EnumBindingList{T}"/>.
        /// </summary>
        /// <exception cref="ArgumentException">When <typeparamref name="T"/> is not an enum-type.</exception>
        public EnumBindingList()
        {
            // The new() constraint admits any type with a parameterless constructor, so the enum
            // requirement can only be checked at run time.
            if (!typeof(T).IsEnum)
            {
                throw new ArgumentException($"The type '{typeof(T).Name}' is not an enum-type.");
            }

            foreach (EnumMember<T> member in new Enum<T>().Members)
            {
                EnumMember<T>? item = this.CreateItem(member);
                // Overrides of CreateItem may return null to leave a member out of the list.
                if (item != null)
                {
                    this.Add(item);
                }
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="EnumMember{T}"/>.
        /// </summary>
        /// <param name="member">The originating instance.</param>
        /// <returns>The created instance.</returns>
        protected virtual EnumMember<T> CreateItem(EnumMember<T> member)
        {
            return new EnumMember<T>(member.Field!);
        }
    }
}
