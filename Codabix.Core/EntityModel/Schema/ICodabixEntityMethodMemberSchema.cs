/*
 * Schema of a method member that gives parameter schemas either one at a time by name or all
 * together as an array.
 */
namespace Codabix.EntityModel.Schema
{
    public interface ICodabixEntityMethodMemberSchema : ICodabixEntityMemberSchema
    {
        ICodabixEntityParameterSchema GetParameter(string name);

        ICodabixEntityParameterSchema[] GetParameters();
    }
}
