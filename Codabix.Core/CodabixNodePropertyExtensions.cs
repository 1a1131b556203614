using System;
using System.Collections.Generic;

namespace Codabix
{
    /// <summary>
    /// <see cref="CodabixNodeProperty"/> extension methods.
    /// </summary>
    public static class CodabixNodePropertyExtensions
    {
        private static readonly Dictionary<CodabixNodeProperty, string> _propertyNamesByVaues;

        static CodabixNodePropertyExtensions()
        {
            _propertyNamesByVaues = new Dictionary<CodabixNodeProperty, string>();

            foreach (var value in Enum.GetValues<CodabixNodeProperty>())
            {
                var name = Enum.GetName(value);
                // Add throws on a duplicate key, so two enum members sharing one numeric value
                // would make the type initializer fail.
                _propertyNamesByVaues.Add(value, name!);
            }
        }

        /// <summary>
        /// Gets the name of the <see cref="CodabixNodeProperty"/>.
        /// </summary>
        /// <param name="property"/>
        /// <returns>Name of <see cref="CodabixNodeProperty"/>.</returns>
        /// <exception cref="ArgumentException" />
        public static string GetName(this CodabixNodeProperty property)
        {
            // Only defined members are keys; a value cast from an integer with no matching member
            // throws.
            return _propertyNamesByVaues.TryGetValue(property, out var name) ? name : throw new ArgumentException();
        }
    }
}
