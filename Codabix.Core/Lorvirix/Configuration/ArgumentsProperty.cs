using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Lorvirix.Reflection;

namespace Lorvirix.Configuration
{
    /// <summary>
    /// This class represents an arguments property and is used by the <see cref="ArgumentsBase"/> class.
    /// </summary>
    public class ArgumentsProperty
    {
        /// <summary>
        /// All state is read from the property's attributes once in the constructor and never
        /// changes afterwards.
        /// </summary>
        private readonly string[] aliases;

        private readonly object defaultValue;

        private readonly string description;

        private readonly string example;

        private readonly bool isDefault;

        private readonly string name;

        private readonly ArgumentOptions options;

        private readonly object optionalValue;

        private readonly Type propertyType;


        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentsProperty"/> class.
        /// </summary>
        /// <param name="property">The property.</param>
        public ArgumentsProperty(PropertyInfo property)
        {
            Guard.DenyNull(property);

            name = property.Name;

            propertyType = property.PropertyType;

            DefaultArgumentAttribute defaultArgumentAttribute = property.GetAttribute<DefaultArgumentAttribute>();

            // Only the presence of the attribute matters here; none of its members are read.
            isDefault = defaultArgumentAttribute != null;

            DefaultArgumentValueAttribute defaultArgumentValueAttribute = property.GetAttribute<DefaultArgumentValueAttribute>();

            // Without the attribute the field stays null, so a null DefaultValue cannot tell a
            // missing attribute from an explicit null value.
            if (defaultArgumentValueAttribute != null)
            {
                defaultValue = defaultArgumentValueAttribute.Value;
            }

            OptionalArgumentValueAttribute optionalArgumentValueAttribute = property.GetAttribute<OptionalArgumentValueAttribute>();

            // The same holds here: a null OptionalValue may mean the attribute is absent or
            // carries null.
            if (optionalArgumentValueAttribute != null)
            {
                optionalValue = optionalArgumentValueAttribute.Value;
            }

            IEnumerable<ArgumentAliasAttribute> argumentAliasAttributes = property.GetAttributes<ArgumentAliasAttribute>();

            if (argumentAliasAttributes is not null)
            {
                // ToArray runs the attribute query once, so later reads of Aliases do not repeat
                // it.
                aliases = argumentAliasAttributes.Select(attribute => attribute.Alias).ToArray();
            }

            ArgumentDescriptionAttribute argumentDescriptionAttribute = property.GetAttribute<ArgumentDescriptionAttribute>();

            // Without a description attribute, both Description and Example stay null.
            if (argumentDescriptionAttribute != null)
            {
                description = argumentDescriptionAttribute.Description;

                example = argumentDescriptionAttribute.Example;
            }

            ArgumentOptionsAttribute argumentOptionsAttribute = property.GetAttribute<ArgumentOptionsAttribute>();

            // Without the attribute, Options keeps the default value of ArgumentOptions.
            if (argumentOptionsAttribute != null)
            {
                options = argumentOptionsAttribute.Options;
            }
        }


        /// <summary>
        /// Gets the aliases.
        /// </summary>
        /// <returns>The argument alias names to be defined.</returns>
        public IEnumerable<string> Aliases
        {
            get
            {
                // The array is null only when the attribute query returned null; callers then get
                // an empty sequence, never null, and cannot reach the stored array.
                if (aliases != null)
                {
                    foreach (string alias in aliases)
                    {
                        yield return alias;
                    }
                }
            }
        }

        /// <summary>
        /// Gets the default value.
        /// </summary>
        /// <returns>The default value to be defined.</returns>
        public object DefaultValue => defaultValue;

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <returns>The description to be defined.</returns>
        public string Description => description;

        /// <summary>
        /// Gets the custom example.
        /// </summary>
        /// <returns>The custom example text.</returns>
        public string Example => example;

        /// <summary>
        /// Is it the default argument of the specified property.
        /// </summary>
        /// <returns>True if the specified argument is the default argument; otherwise false.</returns>
        public bool IsDefault => isDefault;

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <returns>The name to be defined.</returns>
        public string Name => name;

        /// <summary>
        /// Gets the optional value.
        /// </summary>
        /// <returns>The optional value to be defined.</returns>
        public object OptionalValue => optionalValue;

        /// <summary>
        /// Gets the arguments options.
        /// </summary>
        /// <returns>The arguments options.</returns>
        public ArgumentOptions Options => options;

        /// <summary>
        /// Gets the property type.
        /// </summary>
        /// <returns>The property type.</returns>
        public Type PropertyType => propertyType;
    }
}
