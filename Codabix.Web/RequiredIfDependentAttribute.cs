/*
 * Builds required-if validation messages with property names converted by JsonNaming.ToJsonName.
 * It falls back to DefaultErrorMessage when neither a message nor a resource name is set.
 */
using Umbrella.DataAnnotations;

internal sealed partial class RequiredIfDependentAttribute : RequiredIfAttribute
{
    public RequiredIfDependentAttribute( string dependentProperty, object dependentValue ) : base( dependentProperty, dependentValue ) {
    }

    public override string FormatErrorMessage( string name ) {
        if ( string.IsNullOrEmpty( ErrorMessageResourceName ) && string.IsNullOrEmpty( ErrorMessage ) ) {
            ErrorMessage = DefaultErrorMessage;
        }
        // Enum values go through ToString and JsonNaming; other values are formatted as they are.
        if ( DependentValue is Enum ) {
            return string.Format( ErrorMessageString, JsonNaming.ToJsonName( name ), JsonNaming.ToJsonName( DependentProperty ), JsonNaming.ToJsonName( DependentValue.ToString() ) );
        }
        return string.Format( ErrorMessageString, JsonNaming.ToJsonName( name ), JsonNaming.ToJsonName( DependentProperty ), DependentValue );
    }

    public override string ClientTypeName => "requiredifdependent";

    public override string DefaultErrorMessage => "{0} is required when {1} " + Metadata.ErrorMessage + " {2}.";
}
