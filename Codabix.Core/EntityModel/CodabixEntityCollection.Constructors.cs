namespace Codabix.EntityModel;

using Codabix.EntityModel.Schema;

public partial class CodabixEntityCollection<T>
{
	/// <summary>
	/// Creates a collection whose own schema is taken from its type (see <see cref="CodabixEntityObject.GetSchema"/>).
	/// </summary>
	/// <param name="itemSchema">The schema of the items.</param>
	protected CodabixEntityCollection(ICodabixEntitySchema itemSchema)
	{
		Initialize(itemSchema);
	}

	/// <summary>
	/// Creates a collection whose own schema is taken from its type, with the identifier of an item made from its node.
	/// </summary>
	protected CodabixEntityCollection(ICodabixEntitySchema itemSchema, Guid identifier)
		: base(identifier)
	{
		Initialize(itemSchema);
	}

	protected partial class ItemsBinding
	{
		public ItemsBinding(CodabixEntityCollection<T> entity)
			: base(entity)
		{
		}
	}
}
