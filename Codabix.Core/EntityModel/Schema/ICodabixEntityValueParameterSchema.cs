namespace Codabix.EntityModel.Schema
{
    public interface ICodabixEntityValueParameterSchema : ICodabixEntityValueMemberSchema, ICodabixEntityParameterSchema
    {
    }
}
