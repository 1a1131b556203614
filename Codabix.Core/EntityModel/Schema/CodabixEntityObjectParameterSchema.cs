using System.Diagnostics;

namespace Codabix.EntityModel.Schema
{
    /// <summary>
    /// Represents the schema of codabix entity object parameter
    /// </summary>
    public class CodabixEntityObjectParameterSchema : CodabixEntityObjectMemberSchema, ICodabixEntityObjectParameterSchema // Codabix::EntityModel::Schema::CodabixEntityObjectParameterSchema
    {
        /// <summary>
        /// The direction of the parameter
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixNodeArgumentDirection direction;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityObjectParameterSchema"/> class.
        /// </summary>
        /// <param name="owner">The owner of member.</param>
        /// <param name="schema">The schema of member.</param>
        /// <param name="name">The name of member.</param>
        /// <param name="direction">The direction of member.</param>
        public CodabixEntityObjectParameterSchema(ICodabixEntityMethodMemberSchema owner, ICodabixEntityObjectSchema schema, string name, CodabixNodeArgumentDirection direction)
            : base(owner, schema, name)
        {
            this.direction = direction;
        } // Codabix::EntityModel::Schema::CodabixEntityObjectParameterSchema::CodabixEntityObjectParameterSchema

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityObjectParameterSchema"/> class.
        /// </summary>
        /// <param name="owner">The owner of member.</param>
        /// <param name="schema">The schema of member.</param>
        /// <param name="name">The name of member.</param>
        /// <param name="quantity">The quantity of member.</param>
        /// <param name="direction">The direction of member.</param>
        public CodabixEntityObjectParameterSchema(ICodabixEntityMethodMemberSchema owner, ICodabixEntityObjectSchema schema, string name, int quantity, CodabixNodeArgumentDirection direction)
            : base(owner, schema, name, quantity)
        {
            this.direction = direction;
        } // Codabix::EntityModel::Schema::CodabixEntityObjectParameterSchema::CodabixEntityObjectParameterSchema


        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityObjectParameterSchema"/> class.
        /// </summary>
        /// <param name="owner">The owner of member.</param>
        /// <param name="schema">The schema of member.</param>
        /// <param name="name">The name of member.</param>
        /// <param name="quantity">The quantity of member.</param>
        /// <param name="direction">The direction of member.</param>
        public CodabixEntityObjectParameterSchema(ICodabixEntityMethodMemberSchema owner, ICodabixEntityObjectSchema schema, string name, CodabixEntityMemberQuantity quantity, CodabixNodeArgumentDirection direction)
            : base(owner, schema, name, quantity)
        {
            this.direction = direction;
        } // Codabix::EntityModel::Schema::CodabixEntityObjectParameterSchema::CodabixEntityObjectParameterSchema

        /// <summary>
        /// Gets direction of parameter node
        /// </summary>
        public CodabixNodeArgumentDirection Direction => direction;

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
                return new CodabixEntityObjectParameter(this);
            } // if
            return new CodabixEntityObjectParameter(this, identifier.Value);
        } // Codabix::EntityModel::Schema::CodabixEntityObjectParameterSchema::CreateEntity

        /// <summary>
        /// Creates a string that represents current object
        /// </summary>
        public override string ToString()
        {
            return $"Name={Name};Direction={Direction};Signature={Signature};Type={Type}"
#if DEBUG
                ;
#else
                ;
#endif
        } // Codabix::EntityModel::Schema::CodabixEntityObjectParameterSchema::ToString
    }
} // Codabix::EntityModel::Schema
