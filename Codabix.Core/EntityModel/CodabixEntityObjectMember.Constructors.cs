namespace Codabix.EntityModel
{
    public partial class CodabixEntityObjectMember
    {
        public CodabixEntityObjectMember(Schema.ICodabixEntityObjectMemberSchema schema) : base(schema)
        {
            this.schema = schema;
        }

        private sealed partial class ObjectMemberBinding
        {
            public ObjectMemberBinding(CodabixEntityObjectMember entity) : base(entity)
            {
            }
        }
    }
}
