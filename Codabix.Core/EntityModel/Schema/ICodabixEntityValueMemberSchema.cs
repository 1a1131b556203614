/*
 * Member schema for a value, giving its default value and CodabixType.
 */
namespace Codabix.EntityModel.Schema
{
    public interface ICodabixEntityValueMemberSchema : ICodabixEntityMemberSchema
    {
        object DefaultValue { get; }

        CodabixType ValueType { get; }
    }
}
