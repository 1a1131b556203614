using System;

namespace Lorvirix.Configuration
{
    /// <summary>
    /// This class represents an argument description attribute and is used by the <see cref="ArgumentsBase"/> class.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ArgumentDescriptionAttribute : Attribute
    {
        private readonly string description;

        /// <summary>
        /// Not readonly because it is set with named-argument syntax, for example Example = "...",
        /// after the constructor; it stays null when that argument is omitted.
        /// </summary>
        private string example;


        /// <summary>
        /// Initializes a new instance of the <see cref="ArgumentDescriptionAttribute"/> class.
        /// </summary>
        /// <param name="description">The description to be defined.</param>
        public ArgumentDescriptionAttribute(string description)
        {
            this.description = description;
        }


        /// <summary>
        /// Gets the description to be defined.
        /// </summary>
        /// <returns>The description to be defined.</returns>
        public string Description => description;

        /// <summary>
        /// Gets or sets the custom example.
        /// </summary>
        /// <returns>The custom example text.</returns>
        public string Example
        {
            get
            {
                return example;
            }
            set
            {
                example = value;
            }
        }
    }
}
