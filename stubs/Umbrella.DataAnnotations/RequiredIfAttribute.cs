// Stand-in for the Umbrella.DataAnnotations package, which no package registry serves.
// Only the members Codabix.Web uses.

namespace Umbrella.DataAnnotations
{
    using Umbrella.DataAnnotations.BaseClasses;
    using Umbrella.DataAnnotations.Utilities;

    /// <summary>
    /// The property is required (not null and not blank) when the dependent property stands in the
    /// <see cref="Operator"/> relation (by default: equal) to <see cref="DependentValue"/>.
    /// </summary>
    public class RequiredIfAttribute : ContingentValidationAttribute
    {
        public RequiredIfAttribute(string dependentProperty, Operator @operator, object dependentValue) : base(dependentProperty)
        {
            this.Operator = @operator;
            this.DependentValue = dependentValue;
            this.Metadata = OperatorMetadata.Get(@operator);
        }

        public RequiredIfAttribute(string dependentProperty, object dependentValue) : this(dependentProperty, Operator.EqualTo, dependentValue)
        {
        }

        /// <summary>
        /// The value the dependent property is compared with.
        /// </summary>
        public object DependentValue { get; }

        /// <summary>
        /// How the dependent property is compared with <see cref="DependentValue"/>.
        /// </summary>
        public Operator Operator { get; }

        protected OperatorMetadata Metadata { get; }

        public override string DefaultErrorMessage => "{0} is required due to {1} being " + this.Metadata.ErrorMessage + " {2}.";

        public override string FormatErrorMessage(string name)
        {
            if (string.IsNullOrEmpty(this.ErrorMessageResourceName) && string.IsNullOrEmpty(this.ErrorMessage))
                this.ErrorMessage = this.DefaultErrorMessage;

            return string.Format(this.ErrorMessageString, name, this.DependentProperty, this.DependentValue);
        }

        public override bool IsValid(object value, object dependentValue, object container)
        {
            if (!this.Metadata.IsValid(dependentValue, this.DependentValue))
                return true;

            return value != null && !string.IsNullOrEmpty(value.ToString()?.Trim());
        }
    }
}
