/*
 * Member schema that exposes a full object schema through its Schema property.
 */
namespace Codabix.EntityModel.Schema
{
    public interface ICodabixEntityObjectMemberSchema : ICodabixEntityMemberSchema
    {
        ICodabixEntityObjectSchema Schema { get; }
    }
}
