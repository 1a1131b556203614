/*
 * Status categories from Debug 0 to Error 3, each tagged with a name, display name and description
 * for the type system.
 */
namespace Codabix.EntityModel
{
    [CodabixType(Name = "StatusCategory", DisplayName = "Status Category", Description = "Defines the category of a status.")]
    public enum CodabixEntityStatusCategory
    {
        /// <summary>
        /// Values rise with importance, so comparing numbers orders categories from Debug up to
        /// Error.
        /// </summary>
        [CodabixTypeValue(Name = "Debug", DisplayName = "Debug", Description = "The status is just for debug/diagnostic purposes.")] Debug = 0,
        [CodabixTypeValue(Name = "Information", DisplayName = "Information", Description = "The status is just for information.")] Information = 1,
        [CodabixTypeValue(Name = "Warning", DisplayName = "Warning", Description = "The status warns about unexpected situations.")] Warning = 2,
        [CodabixTypeValue(Name = "Error", DisplayName = "Error", Description = "The status indicates an error during an operation.")] Error = 3,
    }
}
