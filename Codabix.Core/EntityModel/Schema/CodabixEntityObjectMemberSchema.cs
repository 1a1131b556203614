using System.Diagnostics;

namespace Codabix.EntityModel.Schema
{
    /// <summary>
    /// Represents the schema of codabix entity object member
    /// </summary>
    public class CodabixEntityObjectMemberSchema : CodabixEntityMemberSchema, ICodabixEntityObjectMemberSchema // Codabix::EntityModel::Schema::CodabixEntityObjectMemberSchema
    {
        /// <summary>
        /// The schema of the member
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ICodabixEntityObjectSchema schema;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityObjectMemberSchema"/> class.
        /// </summary>
        /// <param name="owner">The owner of member.</param>
        /// <param name="schema">The schema of member.</param>
        /// <param name="name">The name of member.</param>
        public CodabixEntityObjectMemberSchema(ICodabixEntitySchema owner, ICodabixEntityObjectSchema schema, string name)
            : base(owner, GetSignature(schema), GetType(schema), name)
        {
            Lorvirix.Guard.DenyNull(schema, "schema", false
#if DEBUG
            );
#else
                );
#endif
            this.schema = schema;
        } // Codabix::EntityModel::Schema::CodabixEntityObjectMemberSchema::CodabixEntityObjectMemberSchema

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityObjectMemberSchema"/> class.
        /// </summary>
        /// <param name="owner">The owner of member.</param>
        /// <param name="schema">The schema of member.</param>
        /// <param name="name">The name of member.</param>
        /// <param name="quantity">The quantity of member.</param>
        public CodabixEntityObjectMemberSchema(ICodabixEntitySchema owner, ICodabixEntityObjectSchema schema, string name, int quantity)
            : base(owner, GetSignature(schema), GetType(schema), name, quantity)
        {
            Lorvirix.Guard.DenyNull(schema, "schema", false
#if DEBUG
            );
#else
                );
#endif
            this.schema = schema;
        } // Codabix::EntityModel::Schema::CodabixEntityObjectMemberSchema::CodabixEntityObjectMemberSchema

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityObjectMemberSchema"/> class.
        /// </summary>
        /// <param name="owner">The owner of member.</param>
        /// <param name="schema">The schema of member.</param>
        /// <param name="name">The name of member.</param>
        /// <param name="quantity">The quantity of member.</param>
        public CodabixEntityObjectMemberSchema(ICodabixEntitySchema owner, ICodabixEntityObjectSchema schema, string name, CodabixEntityMemberQuantity quantity)
            : base(owner, GetSignature(schema), GetType(schema), name, quantity)
        {
            Lorvirix.Guard.DenyNull(schema, "schema", false
#if DEBUG
            );
#else
                );
#endif
            this.schema = schema;
        } // Codabix::EntityModel::Schema::CodabixEntityObjectMemberSchema::CodabixEntityObjectMemberSchema

        /// <summary>
        /// Gets schema
        /// </summary>
        public ICodabixEntityObjectSchema Schema => schema;

        /// <summary>
        /// Gets signature of schema
        /// </summary>
        /// <param name="schema">The schema of member.</param>
        /// <returns>
        /// The schema signature.
        /// </returns>
        private static string GetSignature(ICodabixEntityObjectSchema schema)
        {
            Lorvirix.Guard.DenyNull(schema, "schema", false
#if DEBUG
            );
#else
                );
#endif
            return schema.Signature;
        } // Codabix::EntityModel::Schema::CodabixEntityObjectMemberSchema::GetSignature

        /// <summary>
        /// Gets type of schema
        /// </summary>
        /// <param name="schema">The schema of member.</param>
        /// <returns>
        /// The schema type.
        /// </returns>
        private static CodabixEntityType GetType(ICodabixEntityObjectSchema schema)
        {
            Lorvirix.Guard.DenyNull(schema, "schema", false
#if DEBUG
            );
#else
                );
#endif
            return schema.Type;
        } // Codabix::EntityModel::Schema::CodabixEntityObjectMemberSchema::GetType

        /// <summary>
        /// Creates codabix entity
        /// </summary>
        /// <param name="identifier">The code identifier</param>
        /// <returns>
        /// The object codabix entity.
        /// </returns>
        public override ICodabixEntity CreateEntity(System.Guid? identifier)
        {
            if (!identifier.HasValue)
            {
                return new CodabixEntityObjectMember(this);
            } // if
            return new CodabixEntityObjectMember(this, identifier.Value);
        } // Codabix::EntityModel::Schema::CodabixEntityObjectMemberSchema::CreateEntity

        /// <summary>
        /// Creates a string that represents current object
        /// </summary>
        public override string ToString()
        {
            return $"Name={Name};Signature={Signature};Type={Type}"
#if DEBUG
                ;
#else
                ;
#endif
        } // Codabix::EntityModel::Schema::CodabixEntityObjectMemberSchema::ToString
    }
} // Codabix::EntityModel::Schema
