namespace Codabix.EntityModel.Schema
{
    /// <summary>
    /// The schema of the entity object type <typeparamref name="T"/> (created once per type by <see cref="CodabixEntityObjectTypeSchema.Of(System.Type)"/>).
    /// </summary>
    public class CodabixEntityObjectTypeSchema<T> : CodabixEntityObjectTypeSchema
        where T : ICodabixEntityObject
    {
        public CodabixEntityObjectTypeSchema()
            : base(typeof(T))
        {
        }
    }
}
