/*
 * Member schema for a parameter, adding its CodabixNodeArgumentDirection.
 */
namespace Codabix.EntityModel.Schema
{
    public interface ICodabixEntityParameterSchema : ICodabixEntityMemberSchema
    {
        CodabixNodeArgumentDirection Direction { get; }
    }
}
