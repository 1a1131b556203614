using System.Collections.ObjectModel;
using Lorvirix;

namespace Codabix.EntityModel
{
	/// <summary>Represents a collection of all members of a <see cref="CodabixEntityObject" />.</summary>
	public class CodabixEntityMemberCollection : KeyedCollection<String, ICodabixEntityMember>
	{

		/// <summary>Creates a new instance of the <see cref="CodabixEntityMemberCollection" /> class with specified arguments.</summary>
		/// <param name="owner">The <see cref="CodabixEntityObject" /> that owns the members in this collection.</param>
		/// <exception cref="ArgumentNullException"><paramref name="owner" /> is null.</exception>
		public CodabixEntityMemberCollection(ICodabixEntityObject owner)
		{
			Guard.DenyNull(owner, nameof(owner));
			_Owner = owner;
		}


		#region Methods

		/// <inheritdoc />
		protected override void ClearItems()
		{
			// Take a snapshot first and clear owners only after base.ClearItems. That way each
			// Owner setter finds itself absent and does not call Remove back into this collection
			// mid-clear.
			var items = new ICodabixEntityMember[Count];
			Items.CopyTo(items, 0);

			base.ClearItems();

			for (Int32 i = 0; i < items.Length; i++)
				items[i].Owner = null;
		}

		/// <inheritdoc />
		protected override String GetKeyForItem(ICodabixEntityMember item)
		{
			Guard.DenyNull(item, nameof(item));
			// Member names are the keys, so two members with the same name cannot share one owner.
			return item.Name;
		}

		/// <inheritdoc />
		protected override void InsertItem(Int32 index, ICodabixEntityMember item)
		{
			// Insert before setting Owner so the setter sees the item contained and does not Add
			// it again. A duplicate name throws here, before Owner changes.
			base.InsertItem(index, item);
			item.Owner = _Owner;
		}

		/// <inheritdoc />
		protected override void RemoveItem(Int32 index)
		{
			var oldItem = Items[index];
			// Remove before clearing Owner so the setter's Contains check fails and it does not
			// call Remove again.
			base.RemoveItem(index);
			oldItem.Owner = null;
		}

		/// <inheritdoc />
		protected override void SetItem(Int32 index, ICodabixEntityMember item)
		{
			var oldItem = Items[index];
			base.SetItem(index, item);
			oldItem.Owner = null;
			item.Owner = _Owner;
		}

		#endregion


		#region Fields

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly ICodabixEntityObject _Owner;

		#endregion

	}
}
