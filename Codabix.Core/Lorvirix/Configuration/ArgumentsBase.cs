using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Lorvirix.Reflection;

namespace Lorvirix.Configuration
{
    /// <summary>
    /// The <see cref="ArgumentsBase"/> helps to get all arguments of the started process (exe).
    /// </summary>
    /// <example>
    /// <list type="table">
    /// <item>
    /// <term>Option true</term>
    /// <description>
    /// Just pass the argument name, e.g. /uac
    /// </description>
    /// </item>
    /// <item>
    /// <term>Option false</term>
    /// <description>
    /// Do not pass the argument name
    /// </description>
    /// </item>
    /// <item>
    /// <term>Option value</term>
    /// <description>
    /// Use '=' to define the optional value of the argument, e.g. /uac=true or /username=Example
    /// </description>
    /// </item>
    /// <item>
    /// <term>Option string with spaces</term>
    /// <description>
    /// Use '"' to define values with spaces, e.g. "/first name"="Frosty Mustermann"
    /// </description>
    /// </item>
    /// </list>
    /// </example>
    public class ArgumentsBase
    {
        private static readonly Regex argumentRegex = new(@"
            (?:(?:/|-{0,2})                                 # option-marker
            (?<Argument>[0-9a-zA-Z]+(?:[0-9a-zA-Z\.]*)))?   # argument-name
            (?:(\=|\:) (?<SubArgument>(?:.*)))?",            // sub-argument

            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);

        private readonly ArgumentsPropertyCollection properties;

        private readonly ArgumentsPropertyValueCollection values;


        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentsBase"/> class.
        /// </summary>
        /// <param name="arguments">The additional arguments.</param>
        public ArgumentsBase(params string[] arguments)
        {
            properties = new ArgumentsPropertyCollection();
            values = new ArgumentsPropertyValueCollection();

            LoadProperties();

            List<string> argumentList = new List<string>(Environment.GetCommandLineArgs());

            argumentList.AddRange(arguments);

            LoadValues(argumentList.ToArray());
        }


        /// <summary>
        /// Gets apply license code.
        /// </summary>
        [ArgumentAlias("lic.apply")]
        [ArgumentAlias("license.apply")]
        [ArgumentDescription("Apply license code.")]
        [ArgumentOptions(ArgumentOptions.Internal)]
        [DefaultArgumentValue(null)]
        public string ApplyLicenseCode => (string)this["ApplyLicenseCode"];

        /// <summary>
        /// True if the user account control mode is enable.
        /// </summary>
        /// <returns>True if the user account control mode is enable; otherwise false.</returns>
        [ArgumentAlias("uac")]
        [ArgumentDescription("Executes in user account control mode using runas.")]
        [ArgumentOptions(ArgumentOptions.Internal)]
        [DefaultArgumentValue(false)]
        public bool IsUserAccountControlMode => (bool)this["IsUserAccountControlMode"];

        /// <summary>
        /// Gets license project-name.
        /// </summary>
        [ArgumentAlias("lic.name")]
        [ArgumentAlias("license.name")]
        [ArgumentDescription("Defines the license project name.")]
        [ArgumentOptions(ArgumentOptions.Internal)]
        [DefaultArgumentValue(null)]
        public string LicenseProjectName => (string)this["LicenseProjectName"];

        /// <summary>
        /// Gets license validation code.
        /// </summary>
        [ArgumentAlias("lic.key")]
        [ArgumentAlias("license.key")]
        [ArgumentDescription("Defines the license validation key.")]
        [ArgumentOptions(ArgumentOptions.Internal)]
        [DefaultArgumentValue(null)]
        public string LicenseValidationKey => (string)this["LicenseValidationKey"];

        /// <summary>
        /// Gets license product-id.
        /// </summary>
        [ArgumentAlias("lic.id")]
        [ArgumentAlias("license.id")]
        [ArgumentDescription("Defines the license product ID.")]
        [ArgumentOptions(ArgumentOptions.Internal)]
        [DefaultArgumentValue(null)]
        public string LicenseProductId => (string)this["LicenseProductId"];

        /// <summary>
        /// Gets arguments properties.
        /// </summary>
        /// <returns>The arguments properties.</returns>
        public ArgumentsPropertyCollection Properties => properties;

        /// <summary>
        /// Gets arguments property values.
        /// </summary>
        /// <returns>The arguments property values.</returns>
        public ArgumentsPropertyValueCollection PropertyValues => values;

        /// <summary>
        /// Gets remove license code.
        /// </summary>
        [ArgumentAlias("lic.remove")]
        [ArgumentAlias("license.remove")]
        [ArgumentDescription("Remove license code.")]
        [ArgumentOptions(ArgumentOptions.Internal)]
        [DefaultArgumentValue(null)]
        public string RemoveLicenseCode => (string)this["RemoveLicenseCode"];

        /// <summary>
        /// Gets show help.
        /// </summary>
        [ArgumentAlias("?")]
        [ArgumentAlias("h")]
        [ArgumentAlias("help")]
        [ArgumentDescription("Display supported arguments.")]
        [DefaultArgumentValue(false)]
        public bool ShowHelp => (bool)this["ShowHelp"];

        /// <summary>
        /// Gets the verbosity.
        /// </summary>
        [ArgumentAlias("v")]
        [ArgumentAlias("verbose")]
        [ArgumentDescription("Print extended output. Optionally to a specific target (default is 'console').", Example = "/verbose or /verbose=gui")]
        [DefaultArgumentValue(Verbosity.None)]
        [OptionalArgumentValue(Verbosity.Console)]
        public Verbosity Verbosity => (Verbosity)this["Verbosity"];


        /// <summary>
        /// Gets the <see cref="object"/> with the specified property name.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>The value of the property.</returns>
        /// <exception cref="KeyNotFoundException">Invalid <paramref name="propertyName"/>.</exception>
        public object this[string propertyName]
        {
            get
            {
                if (properties.Contains(propertyName))
                {
                    var property = properties[propertyName];

                    if (values.Contains(property))
                    {
                        return values[property].Value;
                    }

                    return property.DefaultValue;
                }

                throw new KeyNotFoundException();
            }
        }


        /// <summary>
        /// Returns the <see cref="ArgumentsPropertyValue"/> of the specified arguments <paramref name="propertyName"/>.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>The <see cref="ArgumentsPropertyValue"/> of the specified arguments.</returns>
        public ArgumentsPropertyValue GetValue(string propertyName)
        {
            if (properties.Contains(propertyName))
            {
                var property = properties[propertyName];

                if (values.Contains(property))
                {
                    return values[property];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the <see cref="ArgumentsPropertyValue"/> of the current arguments.
        /// </summary>
        /// <returns>The <see cref="ArgumentsPropertyValue"/> of the current arguments.</returns>
        public ArgumentsPropertyValue[] GetValues()
        {
            return values.ToArray();
        }

        /// <summary>
        /// Returns the current arguments as <see cref="string"/>.
        /// </summary>
        /// <returns>The current arguments as string.</returns>
        public override string ToString()
        {
            return string.Join(" ", values.Select(value => value.ToString()).ToArray());
        }

        private static ArgumentsPropertyValue ParseValue(ArgumentsProperty property, string subArgumentValue, string actualParsedArgument, bool defaultArgument)
        {
            object value = property.DefaultValue;

            Type propertyType = property.PropertyType;

            bool isEnumType = propertyType.IsEnum;

            if (propertyType == typeof(string))
            {
                value = subArgumentValue;
            }
            else if (propertyType == typeof(bool) && subArgumentValue is null)
            {
                value = true;
            }
            else if (subArgumentValue is not null && isEnumType && Enum.GetNames(propertyType).Any(name => string.Equals(name, subArgumentValue, StringComparison.OrdinalIgnoreCase)))
            {
                value = Enum.Parse(propertyType, subArgumentValue, true);
            }
            else if (subArgumentValue is not null)
            {
                value = Convert.ChangeType(subArgumentValue, propertyType, CultureInfo.InvariantCulture);
            }

            if (subArgumentValue is null && property.OptionalValue is not null)
            {
                value = property.OptionalValue;
            }

            return new ArgumentsPropertyValue(property, value, actualParsedArgument, defaultArgument);
        }

        private static bool TryParse(ArgumentsProperty property, string argumentName, out bool defaultArgument)
        {
            defaultArgument = false;

            if (property.Name.EqualsIgnoreCase(argumentName))
            {
                return true;
            }

            foreach (string alias in property.Aliases)
            {
                if (alias.EqualsIgnoreCase(argumentName))
                {
                    return true;
                }
            }

            defaultArgument = String.IsNullOrEmpty(argumentName) && property.IsDefault;

            return defaultArgument;
        }

        private void LoadProperties()
        {
            foreach (var propertyInfo in GetType().GetProperties())
            {
                if (propertyInfo.IsDefined<ArgumentAliasAttribute>())
                {
                    properties.Add(new ArgumentsProperty(propertyInfo));
                }
            }
        }

        private void LoadValues(string[] argumentList)
        {
            // The first argument is the process.
            for (int index = 1; index < argumentList.Length; index++)
            {
                string argument = argumentList[index];

                foreach (Match match in argumentRegex.Matches(argument))
                {
                    string argumentName = match.Groups["Argument"].Value.TrimToNull();
                    string argumentValue = match.Groups["SubArgument"].Value.TrimToNull();

                    if (!string.IsNullOrEmpty(argumentName) || !string.IsNullOrEmpty(argumentValue))
                    {
                        foreach (ArgumentsProperty property in properties)
                        {
                            if (TryParse(property, argumentName, out bool defaultArgument))
                            {
                                ArgumentsPropertyValue propertyValue = ParseValue(property, argumentValue, argument, defaultArgument);

                                if (!values.Contains(property))
                                {
                                    values.Add(propertyValue);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
