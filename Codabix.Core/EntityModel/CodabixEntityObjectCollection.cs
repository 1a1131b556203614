namespace Codabix.EntityModel;

using Codabix.EntityModel.Schema;
using System.Collections.Specialized;

/// <summary>
/// Represents a collection of entity objects whose schema is taken from its type; each item is a child entity object of the collection.
/// </summary>
/// <typeparam name="T">The type of the items.</typeparam>
public class CodabixEntityObjectCollection<T> : CodabixEntityCollection<T>
	where T : ICodabixEntityObject
{
	protected CodabixEntityObjectCollection()
		: base(CodabixEntityObjectTypeSchema.Of(typeof(T)))
	{
	}

	/// <summary>An item that is itself a collection (made from its node, with the node's identifier).</summary>
	protected CodabixEntityObjectCollection(Guid identifier)
		: base(CodabixEntityObjectTypeSchema.Of(typeof(T)), identifier)
	{
	}

	/// <inheritdoc />
	protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
	{
		if (e.OldItems != null)
		{
			foreach (T item in e.OldItems)
			{
				if (ReferenceEquals(item.Parent, this))
				{
					item.Parent = null;
				}
			}
		}

		if (e.NewItems != null)
		{
			foreach (T item in e.NewItems)
			{
				item.Parent = this;
			}
		}

		base.OnCollectionChanged(e);
	}
}
