// Stand-in for the Umbrella.DataAnnotations package, which no package registry serves.
// Only the members Codabix.Web uses.

namespace Umbrella.DataAnnotations.BaseClasses
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Linq;
    using System.Reflection;

    /// <summary>
    /// A validation attribute whose check depends on the value of another property of the same object
    /// (the <see cref="DependentProperty"/>). It needs the object: validate it with a <see cref="ValidationContext"/>
    /// (as MVC model validation and <see cref="Validator"/> do).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, AllowMultiple = false)]
    public abstract class ContingentValidationAttribute : ValidationAttribute
    {
        protected ContingentValidationAttribute(string dependentProperty)
        {
            this.DependentProperty = dependentProperty;
        }

        /// <summary>
        /// The name of the property of the same object whose value the check depends on.
        /// </summary>
        public string DependentProperty { get; }

        /// <summary>
        /// The name under which client-side validation knows this check.
        /// </summary>
        public virtual string ClientTypeName => this.GetType().Name.Replace("Attribute", string.Empty).ToLowerInvariant();

        /// <summary>
        /// The error message format used when none is given; {0} is the property name, {1} the dependent property.
        /// </summary>
        public virtual string DefaultErrorMessage => "{0} is invalid due to {1}.";

        public override bool RequiresValidationContext => true;

        /// <summary>
        /// Returns whether <paramref name="value"/> is valid, given the <paramref name="dependentValue"/> of the
        /// dependent property of <paramref name="container"/>.
        /// </summary>
        public abstract bool IsValid(object value, object dependentValue, object container);

        public override string FormatErrorMessage(string name)
        {
            if (string.IsNullOrEmpty(this.ErrorMessageResourceName) && string.IsNullOrEmpty(this.ErrorMessage))
                this.ErrorMessage = this.DefaultErrorMessage;

            return string.Format(this.ErrorMessageString, name, this.DependentProperty);
        }

        public override bool IsValid(object? value) =>
            throw new NotSupportedException(this.GetType().Name + " needs the validated object: validate it with a ValidationContext.");

        protected override ValidationResult? IsValid(object? value, ValidationContext validationContext)
        {
            object container = validationContext.ObjectInstance;
            if (this.IsValid(value!, this.GetDependentPropertyValue(container)!, container))
                return ValidationResult.Success;

            string[]? memberNames = validationContext.MemberName is null ? null : new[] { validationContext.MemberName };
            return new ValidationResult(this.FormatErrorMessage(validationContext.DisplayName), memberNames);
        }

        /// <summary>
        /// The parameters client-side validation needs for this check.
        /// </summary>
        protected virtual IEnumerable<KeyValuePair<string, object>> GetClientValidationParameters()
        {
            return new[] { new KeyValuePair<string, object>("dependentproperty", this.DependentProperty) };
        }

        private object? GetDependentPropertyValue(object? container)
        {
            // The dependent property may be a dotted path ("Command.Type").
            object? current = container;
            foreach (string name in this.DependentProperty.Split('.'))
            {
                if (current is null)
                    return null;

                PropertyInfo? property = current.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance)
                    ?? throw new InvalidOperationException($"{current.GetType().Name} has no property '{name}' ({this.GetType().Name} depends on '{this.DependentProperty}').");
                current = property.GetValue(current);
            }
            return current;
        }
    }
}
