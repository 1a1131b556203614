using Lorvirix;
using CodabixEntityMemberSchema = Codabix.EntityModel.Schema.ICodabixEntityMemberSchema;

namespace Codabix.EntityModel
{
	/// <summary>Represents the base class for all <see cref="CodabixEntityObject" />s' members.</summary>
	/// <remarks>Do not inherit from the <see cref="CodabixEntityMember" /> class directly. Inherit from the <see cref="CodabixEntityMemberBase" /> class instead.</remarks>
	public abstract class CodabixEntityMember : CodabixEntity, ICodabixEntityMember
	{

		/// <summary>Creates a new instance of the <see cref="CodabixEntityMember" /> class with specified arguments.</summary>
		/// <param name="schema">The <see cref="CodabixEntitySchema" /> instance that defines meta information about this object.</param>
		protected CodabixEntityMember(CodabixEntityMemberSchema schema) : base(schema, Guid.Empty)
		{
			// This must be assigned before NodeProperty is resolved, because Name reads through
			// Schema to this field.
			_Schema = schema;

			// This is resolved once, with no setter. Later changes to the schema's name do not
			// update NodeProperty or IsNodeProperty.
			NodeProperty = CodabixNodePropertyNames.GetValue(Name);
		}

		/// <summary>Creates a new instance of the <see cref="CodabixEntityMember" /> class with specified arguments.</summary>
		/// <param name="schema">The <see cref="CodabixEntitySchema" /> instance that defines meta information about this object.</param>
		/// <param name="identifier">The associated <see cref="CodabixEntity.Identifier" />.</param>
		protected CodabixEntityMember(CodabixEntityMemberSchema schema, Guid identifier) : base(schema, identifier)
		{
			_Schema = schema;

			NodeProperty = CodabixNodePropertyNames.GetValue(Name);
		}


		#region Properties

		/// <summary>Returns a value indicating whether the member maps to a <see cref="CodabixNodeProperty" /> value.</summary>
		public Boolean IsNodeProperty => NodeProperty.HasValue;

		/// <summary>Gets the name of this member.</summary>
		public String Name { get { return Schema.Name; } }

		/// <summary>Gets the <see cref="CodabixEntityObject" /> instance that owns this member.</summary>
		public virtual ICodabixEntityObject? Owner
		{
			get => _Owner;
			set
			{
				// This equality check ends the round trip. The collection's InsertItem sets Owner
				// back to the value already stored, and that nested call must be a no-op.
				if (_Owner != value)
				{
					// Remove re-enters this setter with null through the collection's RemoveItem.
					// The member is already gone by then, so the nested call only clears _Owner,
					// and the assignment below overwrites it.
					if (_Owner != null && _Owner.Members.Contains(this))
						_Owner.Members.Remove(this);

					_Owner = value;

					if (_Owner != null)
					{
						// The Contains check skips Add when the collection itself is assigning the
						// owner after inserting. A second Add would throw on the duplicate name
						// key.
						if (!_Owner.Members.Contains(this))
							_Owner.Members.Add(this);
					}
				}
			}
		}

		/// <summary>Gets an optional <see cref="CodabixNodeProperty" /> value.</summary>
		public CodabixNodeProperty? NodeProperty { get; }

		/// <summary>Gets the underlying schema that defines meta information about this object.</summary>
		public new CodabixEntityMemberSchema Schema { get { return _Schema; } }

		#endregion


		#region Fields

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly CodabixEntityMemberSchema _Schema;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private ICodabixEntityObject? _Owner;

		#endregion


		// Methods

		/// <inheritdoc />
		public override String ToString()
		{
			return $"{Name}: {EntityType}";
		}
	}
}
