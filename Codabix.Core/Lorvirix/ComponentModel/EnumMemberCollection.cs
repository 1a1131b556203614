using System.Collections.ObjectModel;
using System.Reflection;

namespace Lorvirix.ComponentModel
{
    /// <summary>
    /// Represents a collection of enum members that are keyed by their enum value.
    /// </summary>
    /// <typeparam name="T">The type of the enum.</typeparam>
    public class EnumMemberCollection<T> : KeyedCollection<T, EnumMember<T>>
        where T : new()
    {
        /// <summary>
        /// Adds the specified field as an <see cref="EnumMember{T}"/>.
        /// </summary>
        /// <param name="field">The field to add.</param>
        /// <returns>The instance that was created as a result of the operation.</returns>
        internal EnumMember<T> Add(FieldInfo field)
        {
            var member = new EnumMember<T>(field);
            // Throws ArgumentException if a member with the same value is already present, so two
            // names sharing one value cannot both be added.
            base.Add(member);

            return member;
        }

        /// <summary>
        /// Extracts the key from the specified member.
        /// </summary>
        /// <param name="item">The member from which to extract the key.</param>
        /// <returns>The enum value of the member.</returns>
        protected override T GetKeyForItem(EnumMember<T> item)
        {
            // Also called when items are replaced or removed, so it must give the same key for the
            // same item every time.
            Guard.DenyNull(item, nameof(item));

            return item.Value;
        }
    }
}
