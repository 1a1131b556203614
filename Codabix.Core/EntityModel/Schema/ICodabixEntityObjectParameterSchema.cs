namespace Codabix.EntityModel.Schema
{
    public interface ICodabixEntityObjectParameterSchema : ICodabixEntityObjectMemberSchema, ICodabixEntityParameterSchema
    {
    }
}
