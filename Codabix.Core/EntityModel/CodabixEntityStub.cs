/*
 * Creates a placeholder entity for a given identifier that uses the null schema and a binding of
 * its own private type. Create is a thin factory over the constructor, and ToString shows the
 * identifier in the "N" format (32 hex digits, no hyphens).
 */
using Codabix.EntityModel.Schema;
using System;
using System.Collections.Immutable;

namespace Codabix.EntityModel
{
	/// <summary>
	/// Represents an entity stub which has the purpose of holding <see cref="ICodabixEntity"/>.
	/// </summary>
	public partial class CodabixEntityStub : CodabixEntity, ICodabixEntityStub
	{
		#region public methods

		//============================================================
		// Create

		public static CodabixEntityStub Create(Guid identifier)
		{
			return new CodabixEntityStub(identifier);
		}

		//============================================================
		// ToString

		public override string ToString()
		{
			return "Stub( " + Identifier.ToString("N");
		}
		#endregion

		#region protected methods

		//............................................................
		// CreateBinding

		protected override CodabixEntityBinding CreateBinding()
		{
			CodabixEntityStub thisStub = this;

			// Each call creates a new StubBinding tied to this stub.
			return new StubBinding(thisStub);
		}

		//............................................................
		// GetSchema

		protected override ICodabixEntitySchema GetSchema()
		{
			// Every stub shares the single null schema instance instead of a schema built from its
			// own type.
			return CodabixEntityNullSchema.Instance;
		}
		#endregion

		#region private types

		//============================================================
		// StubBinding

		private sealed class StubBinding : CodabixEntityBinding
		{
			#region public constructors/destructors
			//----------------------------------------
			// StubBinding

			public StubBinding(CodabixEntityStub entity)
				: base(entity)
			{
				p_entity = entity;
			}
			#endregion

			#region private data

			//----------------------------------------
			// p_entity

			private CodabixEntityStub p_entity;
			#endregion
		}
		#endregion
	}
}
