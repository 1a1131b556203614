namespace Lorvirix.Reflection
{
    using System;
    using System.Reflection;

    public static partial class Property
    {
        /// <summary>
        /// Creates the get and set delegates of a property of an instance; a delegate is null if the property has no such
        /// accessor.
        /// </summary>
        /// <typeparam name="T">The type of the property.</typeparam>
        /// <param name="instance">The instance the delegates are bound to.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>The delegates of the property.</returns>
        /// <exception cref="MissingMemberException">The instance has no property named <paramref name="propertyName"/>.</exception>
        public static Delegates<T> CreateDelegates<T>(object instance, string propertyName)
        {
            Guard.DenyNull(instance, nameof(instance));
            Guard.DenyNullOrEmpty(propertyName, nameof(propertyName));

            PropertyInfo property = instance.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                ?? throw new MissingMemberException(instance.GetType().FullName, propertyName);

            Func<T> getMethod = property.GetMethod?.CreateDelegate<Func<T>>(instance);
            Action<T> setMethod = property.SetMethod?.CreateDelegate<Action<T>>(instance);

            return new Delegates<T>(getMethod, setMethod);
        }
    }
}
