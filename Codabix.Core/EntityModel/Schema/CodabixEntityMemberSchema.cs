/*
 * Base schema for a member of another entity schema. It adds an owning schema, a name and a
 * quantity to the signature and type held by the base.
 */
using Lorvirix;

namespace Codabix.EntityModel.Schema
{
    public abstract class CodabixEntityMemberSchema : CodabixEntitySchema, ICodabixEntityMemberSchema
    {
        private readonly string name;
        private readonly ICodabixEntitySchema owner;
        /// <summary>
        /// Stays at the enum's default value when the four-argument constructor is used.
        /// </summary>
        private readonly CodabixEntityMemberQuantity quantity;

        protected CodabixEntityMemberSchema(ICodabixEntitySchema owner, string signature, CodabixEntityType type, string name) : base(signature, type)
        {
            // A member needs an owner and a non-empty name; the guards reject anything else before
            // the fields are set.
            Guard.DenyNull(owner, nameof(owner), false);
            Guard.DenyNullOrEmpty(name, nameof(name));

            this.owner = owner;
            this.name = name;
        }

        protected CodabixEntityMemberSchema(ICodabixEntitySchema owner, string signature, CodabixEntityType type, string name, int quantity) : this(owner, signature, type, name)
        {
            // The int is cast with no range check, so any value is stored, even one with no named
            // enum member.
            this.quantity = (CodabixEntityMemberQuantity)quantity;
        }

        protected CodabixEntityMemberSchema(ICodabixEntitySchema owner, string signature, CodabixEntityType type, string name, CodabixEntityMemberQuantity quantity) : this(owner, signature, type, name, (int)quantity)
        {
        }

        public sealed override string Name => name;

        /// <summary>
        /// Returns -1 unless a subclass supplies its own order.
        /// </summary>
        public virtual int Order => -1;

        public ICodabixEntitySchema Owner => owner;

        public CodabixEntityMemberQuantity Quantity => quantity;

        public override string ToString()
        {
            return $"{Name}: {Signature} -> {Type}";
        }
    }
}
