/*
 * Wraps ICustomAttributeProvider lookups so that a TypeLoadException raised while reading
 * attributes never escapes. When one is caught, single-attribute lookups return null or default,
 * collection lookups return an empty array and IsDefined returns false. Overloads without an
 * inherit argument forward to the inherit overloads with false. The non-generic and generic
 * versions differ only in whether a type filter and a typed cast are applied. Each inherit
 * overload passes the provider to Guard.DenyNull before any reflection call.
 */
namespace Lorvirix.Reflection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// Provides assistance when retrieving attributes.
    /// </summary>
    public static class AttributeProviderExtensions
    {
        /// <inheritdoc cref="ICustomAttributeProvider.GetCustomAttributes(bool)" />
        public static Attribute GetAttribute(this ICustomAttributeProvider provider)
        {
            // The false literal binds to the (bool inherit) overload, so this yields the first
            // attribute of any type and ignores inherited ones.
            return provider.GetAttribute(false);
        }

        /// <inheritdoc cref="ICustomAttributeProvider.GetCustomAttributes(Type, bool)" />
        public static Attribute GetAttribute(this ICustomAttributeProvider provider, Type attributeType)
        {
            // Forwards to the typed overload with inherit set to false.
            return provider.GetAttribute(attributeType, false);
        }

        /// <inheritdoc cref="ICustomAttributeProvider.GetCustomAttributes(bool)" />
        /// <returns>The attribute if defined otherwise <see langword="null"/>.</returns>
        public static Attribute GetAttribute(this ICustomAttributeProvider provider, bool inherit)
        {
            Guard.DenyNull(provider, nameof(provider));
            object[] attributes = Array.Empty<object>();
            try
            {
                // Without a type filter every attribute counts, so the result is whichever one
                // comes first in the returned array.
                attributes = provider.GetCustomAttributes(inherit);
            }
            catch (TypeLoadException)
            {
                // A TypeLoadException, raised when an attribute's type cannot be loaded, is
                // treated the same as having no attribute.
                return null;
            }

            // An empty array gives null; otherwise only element 0 is returned and any further
            // attributes are dropped.
            return attributes.Length > 0
                ? (Attribute)attributes[0]
                : null;
        }

        /// <inheritdoc cref="ICustomAttributeProvider.GetCustomAttributes(Type, bool)" />
        /// <returns>The attribute if defined otherwise <see langword="null"/>.</returns>
        public static Attribute GetAttribute(this ICustomAttributeProvider provider, Type attributeType, bool inherit)
        {
            Guard.DenyNull(provider, nameof(provider));
            object[] attributes = Array.Empty<object>();
            try
            {
                attributes = provider.GetCustomAttributes(attributeType, inherit);
            }
            catch (TypeLoadException)
            {
                return null;
            }

            // With a type filter the array holds only attributes of attributeType or a derived
            // type; when several match, only the first is returned.
            return attributes.Length > 0
                ? (Attribute)attributes[0]
                : null;
        }

        /// <inheritdoc cref="ICustomAttributeProvider.GetCustomAttributes(bool)" />
        /// <returns>The attribute if defined otherwise the default value of <typeparamref name="T"/>.</returns>
        public static T GetAttribute<T>(this ICustomAttributeProvider provider) where T : Attribute
        {
            return provider.GetAttribute<T>(false);
        }

        /// <inheritdoc cref="ICustomAttributeProvider.GetCustomAttributes(Type, bool)" />
        /// <returns>The attribute if defined otherwise the default value of <typeparamref name="T"/>.</returns>
        public static T GetAttribute<T>(this ICustomAttributeProvider provider, bool inherit) where T : Attribute
        {
            Guard.DenyNull(provider, nameof(provider));
            object[] attributes = Array.Empty<object>();
            try
            {
                // Filtering by typeof(T) means each returned element is a T or derived from it, so
                // the as-cast below does not turn a match into null.
                attributes = provider.GetCustomAttributes(typeof(T), inherit);
            }
            catch (TypeLoadException)
            {
                // default is null here, because T is constrained to Attribute, which is a class.
                return default;
            }

            return attributes.Length > 0
                ? attributes[0] as T
                : default;
        }

        /// <inheritdoc cref="ICustomAttributeProvider.GetCustomAttributes(bool)" />
        /// <returns>The attributes if defined otherwise the empty collection.</returns>
        public static IEnumerable<Attribute> GetAttributes(this ICustomAttributeProvider provider)
        {
            return provider.GetAttributes(false);
        }

        /// <inheritdoc cref="ICustomAttributeProvider.GetCustomAttributes(bool)" />
        /// <returns>The attributes if defined otherwise the empty collection.</returns>
        public static IEnumerable<Attribute> GetAttributes(this ICustomAttributeProvider provider, bool inherit)
        {
            Guard.DenyNull(provider, nameof(provider));
            object[] attributes = Array.Empty<object>();
            try
            {
                attributes = provider.GetCustomAttributes(inherit);
            }
            catch (TypeLoadException)
            {
                // Returning an empty array rather than null lets callers enumerate the result
                // without a null check.
                return Array.Empty<Attribute>();
            }

            // Cast is lazy, but it only wraps the array that has already been fetched, so no
            // TypeLoadException can surface later during enumeration.
            return attributes.Cast<Attribute>();
        }

        /// <inheritdoc cref="ICustomAttributeProvider.GetCustomAttributes(Type, bool)" />
        /// <returns>The attributes if defined otherwise the empty collection.</returns>
        public static IEnumerable<T> GetAttributes<T>(this ICustomAttributeProvider provider) where T : Attribute
        {
            return provider.GetAttributes<T>(false);
        }

        /// <inheritdoc cref="ICustomAttributeProvider.GetCustomAttributes(Type, bool)" />
        /// <returns>The attributes if defined otherwise the empty collection.</returns>
        public static IEnumerable<T> GetAttributes<T>(this ICustomAttributeProvider provider, bool inherit) where T : Attribute
        {
            Guard.DenyNull(provider, nameof(provider));
            object[] attributes = Array.Empty<object>();
            try
            {
                attributes = provider.GetCustomAttributes(typeof(T), inherit);
            }
            catch (TypeLoadException)
            {
                return Array.Empty<T>();
            }

            return attributes.Cast<T>();
        }

        /// <inheritdoc cref="ICustomAttributeProvider.IsDefined(Type, bool)" />
        public static bool IsDefined<T>(this ICustomAttributeProvider provider)
        {
            return provider.IsDefined<T>(false);
        }

        /// <inheritdoc cref="ICustomAttributeProvider.IsDefined(Type, bool)" />
        public static bool IsDefined<T>(this ICustomAttributeProvider provider, bool inherit)
        {
            Guard.DenyNull(provider, nameof(provider));
            try
            {
                // Unlike the GetAttribute overloads, T has no constraint here, so checking the
                // type is left entirely to the provider's IsDefined.
                return provider.IsDefined(typeof(T), inherit);
            }
            catch (TypeLoadException)
            {
            }

            // Reached only after the empty catch has swallowed a TypeLoadException; default here
            // means false.
            return default;
        }
    }
}
