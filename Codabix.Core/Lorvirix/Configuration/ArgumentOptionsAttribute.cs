using System;

namespace Lorvirix.Configuration
{
    /// <summary>
    /// This class represents an argument options attribute and is used by the <see cref="ArgumentsBase"/> class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ArgumentOptionsAttribute : Attribute
    {
        /// <summary>
        /// Only one instance is allowed per property, since AllowMultiple defaults to false, so
        /// every option for the property must come through this single value.
        /// </summary>
        private readonly ArgumentOptions options;


        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentOptionsAttribute"/> class.
        /// </summary>
        /// <param name="options">The options.</param>
        public ArgumentOptionsAttribute(ArgumentOptions options)
        {
            this.options = options;
        }


        /// <summary>
        /// Gets the options.
        /// </summary>
        /// <returns>The argument options to be defined.</returns>
        public ArgumentOptions Options => options;
    }
}
