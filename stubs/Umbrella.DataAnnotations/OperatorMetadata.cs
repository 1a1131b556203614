// Stand-in for the Umbrella.DataAnnotations package, which no package registry serves.
// Only the members Codabix.Web uses.

namespace Umbrella.DataAnnotations.Utilities
{
    using System;

    /// <summary>
    /// The comparison of an <see cref="Operator"/> and the words used for it in error messages.
    /// </summary>
    public sealed class OperatorMetadata
    {
        private static readonly OperatorMetadata equalTo = new OperatorMetadata("equal to", (value, dependentValue) =>
            value == null ? dependentValue == null : value.Equals(dependentValue));

        private static readonly OperatorMetadata notEqualTo = new OperatorMetadata("not equal to", (value, dependentValue) =>
            value == null ? dependentValue != null : !value.Equals(dependentValue));

        private readonly Func<object?, object?, bool> isValid;

        private OperatorMetadata(string errorMessage, Func<object?, object?, bool> isValid)
        {
            this.ErrorMessage = errorMessage;
            this.isValid = isValid;
        }

        /// <summary>
        /// The words for the comparison in an error message, e.g. "not equal to".
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// Returns whether <paramref name="value"/> stands in the operator's relation to <paramref name="dependentValue"/>.
        /// </summary>
        public bool IsValid(object? value, object? dependentValue) => this.isValid(value, dependentValue);

        public static OperatorMetadata Get(Operator @operator) => @operator switch
        {
            Operator.EqualTo => equalTo,
            Operator.NotEqualTo => notEqualTo,
            _ => throw new ArgumentOutOfRangeException(nameof(@operator)),
        };
    }
}
