/*
 * Schema of an object that gives its member schemas either one at a time by name or all together
 * as an array.
 */
namespace Codabix.EntityModel.Schema
{
    public interface ICodabixEntityObjectSchema : ICodabixEntitySchema
    {
        ICodabixEntityMemberSchema GetMember(string name);

        ICodabixEntityMemberSchema[] GetMembers();
    }
}
