using System;

namespace Lorvirix.Configuration
{
    /// <summary>
    /// This class represents an argument alias attribute and is used by the <see cref="ArgumentsBase"/> class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class ArgumentAliasAttribute : Attribute
    {
        /// <summary>
        /// Each instance holds one alias; because AllowMultiple is true, a property gets several
        /// aliases by repeating the attribute.
        /// </summary>
        private readonly string alias;


        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentAliasAttribute"/> class.
        /// </summary>
        /// <param name="alias">The alias to be set.</param>
        public ArgumentAliasAttribute(string alias)
        {
            this.alias = alias;
        }


        /// <summary>
        /// Gets the alias name to be defined.
        /// </summary>
        /// <returns>The alias name.</returns>
        public string Alias => alias;
    }
}
