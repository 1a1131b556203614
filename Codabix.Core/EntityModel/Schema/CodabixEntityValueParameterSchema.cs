using System;
using System.Diagnostics;

namespace Codabix.EntityModel.Schema
{
    /// <summary>
    /// Represents a parameter schema for a value in a Codabix entity method.
    /// </summary>
    public class CodabixEntityValueParameterSchema : CodabixEntityValueMemberSchema, ICodabixEntityValueParameterSchema
    {
        /// <summary>
        /// The direction is the only state this class adds to a value member schema.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly CodabixNodeArgumentDirection direction;

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityValueParameterSchema"/> class.
        /// </summary>
        /// <param name="owner">The owner entity method schema.</param>
        /// <param name="type">The type of the value parameter.</param>
        /// <param name="name">The name of the value parameter.</param>
        /// <param name="direction">The direction of the value parameter.</param>
        public CodabixEntityValueParameterSchema(ICodabixEntityMethodMemberSchema owner, Type type, string name, CodabixNodeArgumentDirection direction) : base(owner, type, name)
        {
            // The direction is stored as given, with no check; each constructor differs only in
            // the base overload it calls.
            this.direction = direction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityValueParameterSchema"/> class.
        /// </summary>
        /// <param name="owner">The owner entity method schema.</param>
        /// <param name="signature">The signature of the value parameter.</param>
        /// <param name="type">The type of the value parameter.</param>
        /// <param name="name">The name of the value parameter.</param>
        /// <param name="direction">The direction of the value parameter.</param>
        public CodabixEntityValueParameterSchema(ICodabixEntityMethodMemberSchema owner, string signature, Type type, string name, CodabixNodeArgumentDirection direction) : base(owner, signature, type, name)
        {
            // The explicit signature goes to the base class; the direction is handled the same as
            // in the other constructors.
            this.direction = direction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityValueParameterSchema"/> class.
        /// </summary>
        /// <param name="owner">The owner entity method schema.</param>
        /// <param name="type">The type of the value parameter.</param>
        /// <param name="name">The name of the value parameter.</param>
        /// <param name="direction">The direction of the value parameter.</param>
        public CodabixEntityValueParameterSchema(ICodabixEntityMethodMemberSchema owner, CodabixEntityType type, string name, CodabixNodeArgumentDirection direction) : base(owner, type, name)
        {
            // This overload takes an entity type instead of a CLR type; the direction is still
            // stored unchecked.
            this.direction = direction;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodabixEntityValueParameterSchema"/> class.
        /// </summary>
        /// <param name="owner">The owner entity method schema.</param>
        /// <param name="signature">The signature of the value parameter.</param>
        /// <param name="type">The type of the value parameter.</param>
        /// <param name="name">The name of the value parameter.</param>
        /// <param name="direction">The direction of the value parameter.</param>
        public CodabixEntityValueParameterSchema(ICodabixEntityMethodMemberSchema owner, string signature, CodabixEntityType type, string name, CodabixNodeArgumentDirection direction) : base(owner, signature, type, name)
        {
            this.direction = direction;
        }

        /// <summary>
        /// Gets the direction of the value parameter.
        /// </summary>
        public CodabixNodeArgumentDirection Direction
        {
            get { return this.direction; }
        }

        /// <summary>
        /// Creates a new instance of the entity represented by the entity schema.
        /// </summary>
        /// <param name="identifier">The optional identifier for the entity.</param>
        /// <returns>The created entity instance.</returns>
        public override ICodabixEntity CreateEntity(Guid? identifier)
        {
            // Without an identifier, the entity is built by the one-argument constructor. Any
            // given value, Guid.Empty included, is passed through unchanged.
            if (identifier.HasValue == false)
            {
                return new CodabixEntityValueParameter(this);
            }
            return new CodabixEntityValueParameter(this, identifier.Value);
        }

        /// <summary>
        /// Returns a string representation of the entity value parameter schema.
        /// </summary>
        /// <returns>A string representation of the entity value parameter schema.</returns>
        public override string ToString()
        {
            // The result has the form "<Name> (<Direction>, <Signature> : <Type>)", with Direction
            // shown by its enum name.
            return $@"{this.Name} ({this.Direction}, {this.Signature} : {this.Type})";
        }
    }
}
