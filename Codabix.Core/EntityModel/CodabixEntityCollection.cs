/*
 * Keeps an ordered, identifier-keyed list of child entities under one entity and keeps that list
 * in step with the children of its bound node. All changes go through the nested ItemCollection,
 * which locks and then reports each change to the owner's CollectionChanged event; the owner marks
 * itself Modified when not initializing. ItemsBinding connects the two sides. Depending on the
 * binding mode, it either writes list changes to the node (deleting or saving items) or rebuilds
 * items from node child changes. While it does either, it suspends itself so the change it makes
 * does not come back as an event. Load, save, init and resume calls are passed on to every item.
 */
namespace Codabix.EntityModel;

using Codabix.EntityModel.Schema;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Diagnostics;
using Lorvirix;

[DebuggerDisplay("Count = {Count}")]
[CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.AddChildNode | CodabixNodeOperationAccess.RemoveChildNode)]
public partial class CodabixEntityCollection<T> : CodabixEntityObject, ICodabixEntityCollection<T>
	where T : ICodabixEntity
{

	/// <summary>
	/// Created once by Initialize and never replaced; every mutation goes through it so that change
	/// events are raised.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ItemCollection<T> items;

	/// <summary>
	/// Used by the CreateItem overloads that take no schema; null is rejected at construction.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ICodabixEntitySchema itemSchema;

	/// <summary>
	/// Backing delegate for CollectionChanged, read once per raise in OnCollectionChanged.
	/// </summary>
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private NotifyCollectionChangedEventHandler collectionChanged;

	public CodabixEntityCollection(ICodabixEntitySchema schema, ICodabixEntitySchema itemSchema, Guid identifier)
			: base((ICodabixEntityObjectSchema)schema, identifier)
	{
		// Throws when itemSchema is null, so items and itemSchema are set for every constructed
		// instance.
		Initialize(itemSchema);
	}



	#region Event CollectionChanged

	public event NotifyCollectionChangedEventHandler CollectionChanged
	{
		// Lock-free subscribe: builds the combined delegate and publishes it only if the field
		// still holds the value it started from; otherwise it retries with the newer value, so
		// concurrent adds are not lost.
		add
		{
			NotifyCollectionChangedEventHandler current = collectionChanged;
			NotifyCollectionChangedEventHandler original;
			do
			{
				original = current;
				NotifyCollectionChangedEventHandler combined = (NotifyCollectionChangedEventHandler)Delegate.Combine(original, value);
				current = Interlocked.CompareExchange(ref collectionChanged, combined, original);
			}
			while (current != original);
		}
		// Same compare-and-swap loop as add, using Delegate.Remove; removing a handler that is not
		// subscribed leaves the field as it was.
		remove
		{
			NotifyCollectionChangedEventHandler current = collectionChanged;
			NotifyCollectionChangedEventHandler original;
			do
			{
				original = current;
				NotifyCollectionChangedEventHandler remaining = (NotifyCollectionChangedEventHandler)Delegate.Remove(original, value);
				current = Interlocked.CompareExchange(ref collectionChanged, remaining, original);
			}
			while (current != original);
		}
	}

	#endregion


	#region Interface IList

	public T this[int index]
	{
		get
		{
			return this.items[index];
		}
	}

	T IList<T>.this[int index]
	{
		get
		{
			return this.items[index];
		}
		set
		{
			// Goes through ItemCollection.SetItem, which raises a Replace change carrying both the
			// new and the old item.
			this.items[index] = value;
		}
	}

	#endregion


	public T this[Guid? key]
	{
		get
		{
			// A null key is rejected; a key with no matching item makes the keyed lookup throw,
			// whereas TryGet returns default.
			Guard.DenyNull(key, "key");
			return items[key.Value];
		}
	}

	#region Interface ICollection

	public int Count
	{
		get
		{
			return this.items.Count;
		}
	}

	public bool IsReadOnly
	{
		get
		{
			// Delegates to the inner collection's read-only flag, viewed as ICollection<T>.
			return this.items.StaticCast<ICollection<T>>().IsReadOnly;
		}
	}

	#endregion

	#region Interface ICodabixEntityCollection

	public ICodabixEntitySchema ItemSchema
	{
		get
		{
			return this.itemSchema;
		}
	}

	/// <summary>
	/// The collection counts as changed when any item is changed: if the base state is InSync but,
	/// say, item 2 of 3 is Modified, the result is Modified. Any base state other than InSync is
	/// returned unchanged.
	/// </summary>
	public override CodabixEntityState State
	{
		get
		{
			CodabixEntityState state = base.State;
			if (state == CodabixEntityState.InSync)
			{
				for (int i = items.Count, j = 0; j < i; j++)
				{
					if (items[j].State != CodabixEntityState.InSync)
					{
						state = CodabixEntityState.Modified;
						break;
					}
				}
			}

			return state;
		}
	}

	#endregion

	/// <summary>
	/// Gives other code in the assembly direct access to the inner list, including its notify
	/// switch.
	/// </summary>
	internal ItemCollection<T> GetItems()
	{
		return this.items;
	}

	/// <summary>
	/// May add default when the item schema does not produce a T.
	/// </summary>
	public T Add()
	{
		var e = CreateItem();
		Add(e);
		return e;
	}

	public void Add(T item)
	{
		this.InsertItem(this.items.Count, item);
	}

	public void Clear()
	{
		this.ClearItems();
	}

	public bool Contains(T item)
	{
		return this.items.Contains(item);
	}

	public bool Contains(Guid? key)
	{
		// A null key never matches.
		if (!key.HasValue)
		{
			return false;
		}
		return this.items.Contains(key.Value);
	}

	/// <summary>
	/// Matches by Identifier, so a different instance with the same identifier counts as contained.
	/// </summary>
	public bool ContainsKey(T item)
	{
		Guard.DenyNull(item, "item");
		return items.Contains(item.Identifier);
	}

	public void CopyTo(T[] array, int arrayIndex)
	{
		this.items.CopyTo(array, arrayIndex);
	}

	public T CreateItem()
	{
		var uuid = null as Guid?;
		return CreateItem(uuid);
	}

	public T CreateItem(Guid? identifier)
	{
		return this.CreateItem(identifier, itemSchema);
	}

	/// <summary>
	/// Returns default when schema is null or the created entity is not a T, so callers test the
	/// result for null.
	/// </summary>
	public T CreateItem(Guid? identifier, ICodabixEntitySchema schema)
	{
		var obj = schema?.CreateEntity(identifier) as object;
		if (obj is T entityCollectionItem)
		{
			return entityCollectionItem;
		}

		return default;
	}

	public IEnumerator<T> GetEnumerator()
	{
		return this.items.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.items.GetEnumerator();
	}

	public int IndexOf(T item)
	{
		return this.items.IndexOf(item);
	}

	public void Insert(int index, T item)
	{
		this.InsertItem(index, item);
	}

	/// <summary>
	/// Returns false when the item is not in the list; otherwise removes it by position through
	/// RemoveItemAt.
	/// </summary>
	public bool Remove(T item)
	{
		var index = IndexOf(item);
		if (index == -1)
		{
			return false;
		}
		RemoveItemAt(index);
		return true;
	}

	/// <summary>
	/// Looks the item up by key, then removes it by position so that RemoveItemAt runs for it.
	/// </summary>
	public bool Remove(Guid? key)
	{
		if (Contains(key))
		{
			var item = this[key];
			var index = IndexOf(item);
			if (index != -1)
			{
				RemoveItemAt(index);
			}
			return index != -1;
		}
		return false;
	}

	public void RemoveAt(int index)
	{
		this.RemoveItemAt(index);
	}

	public bool RemoveKey(T item)
	{
		Guard.DenyNull(item, "item");
		return Remove(item.Identifier);
	}

	public T TryGet(Guid? key)
	{
		if (key.HasValue && items.TryGetValue(key.Value, out var result))
		{
			return result;
		}
		return default;
	}

	internal void RaiseCollectionChanged(NotifyCollectionChangedEventArgs e)
	{
		this.OnCollectionChanged(e);
	}



	/// <summary>
	/// Base first, then each item, in reverse of EndInitCore's order.
	/// </summary>
	protected override void BeginInitCore()
	{
		base.BeginInitCore();
		for (int i = items.Count, j = 0; j < i; j++)
		{
			items[j].BeginInit();
		}
	}

	protected virtual void ClearItems()
	{
		this.items.Clear();
	}

	protected override CodabixEntityBinding CreateBinding()
	{
		return new ItemsBinding(this);
	}

	protected virtual T CreateItem(ICodabixNode node)
	{
		return this.CreateItem(node, itemSchema);
	}

	protected virtual T CreateItem(ICodabixNode node, ICodabixEntitySchema schema)
	{
		return this.CreateItem(node?.Identifier?.Global, schema);
	}

	/// <summary>
	/// Items end initialization before the base, mirroring BeginInitCore.
	/// </summary>
	protected override void EndInitCore()
	{
		int i = items.Count;
		for (int j = 0; j < i; j++)
		{
			items[j].EndInit();
		}
		base.EndInitCore();
	}

	protected virtual void InsertItem(int index, T item)
	{
		items.Insert(index, item);
	}

	/// <summary>
	/// Discards the current items, walking backwards so indices stay valid, and unbinds each one
	/// before it is removed. With Recursive set and an attached node, it creates one item per child
	/// node in child order, binds it, inserts it and loads it. Children that yield no T are
	/// skipped, and later children take their place.
	/// </summary>
	protected override void LoadCore(CodabixEntityLoadSettings settings)
	{
		var items = this.items;
		for (int i = items.Count - 1; i >= 0; i--)
		{
			items[i].Binding.Unbind();
			RemoveAt(i);
		}
		var localBinding = Binding;
		if (settings.IsEnabled(CodabixEntityLoadOptions.Recursive) && !localBinding.Node.IsDetached)
		{
			var service = localBinding.Service;
			var node = localBinding.Node;
			var position = 0;
			var children = node.Children;
			for (int i = children.Count, j = 0; j < i; j++)
			{
				var childNode = children[j];
				var childIdentifier = childNode.Identifier.Global;
				var item = CreateItem(childNode);
				if (item != null)
				{
					item.Binding.Bind(service, childNode);
					items.Insert(position++, item);
				}
				if (item != null) LoadCore(settings, item);
			}
		}

		base.LoadCore(settings);
	}

	protected virtual void LoadCore(CodabixEntityLoadSettings settings, T item)
	{
		item.Load(settings);
	}

	/// <summary>
	/// Any change outside initialization marks this entity Modified. The handler is copied to a
	/// local first so that a concurrent unsubscribe between the null check and the call cannot
	/// cause a null call.
	/// </summary>
	protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
	{
		if (!IsInitializing)
		{
			this.State = CodabixEntityState.Modified;
		}
		var eventHandler = collectionChanged;
		if (eventHandler != null)
		{
			eventHandler(this, e);
		}
	}

	protected virtual void RemoveItemAt(int index)
	{
		items.RemoveAt(index);
	}

	/// <summary>
	/// Items are saved before the base, and only when Recursive is set.
	/// </summary>
	protected override void SaveCore(CodabixEntitySaveSettings settings)
	{
		if (settings.IsEnabled(CodabixEntitySaveOptions.Recursive))
		{
			for (int i = items.Count, j = 0; j < i; j++)
			{
				SaveCore(settings, items[j]);
			}
		}

		base.SaveCore(settings);
	}

	protected virtual void SaveCore(CodabixEntitySaveSettings settings, T item)
		=> item.Save(settings);

	private void Initialize(ICodabixEntitySchema itemSchema)
	{
		Guard.DenyNull(itemSchema, "itemSchema");
		items = new ItemCollection<T>(this);
		this.itemSchema = itemSchema;
	}



	/// <summary>
	/// Keyed by each item's Identifier; as a KeyedCollection, it rejects a second item with an
	/// identifier already present. Each mutation holds syncRoot while it changes the list and
	/// raises the owner's event, so handlers run inside that lock.
	/// </summary>
	internal sealed class ItemCollection<T1> : KeyedCollection<Guid, T1> where T1 : ICodabixEntity
	{
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CodabixEntityCollection<T1> owner;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private bool notifyChanges;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private object syncRoot;

		public ItemCollection(CodabixEntityCollection<T1> collection)
		{
			Guard.DenyNull(collection, "coll");
			owner = collection;
			syncRoot = new object();
			notifyChanges = true;
		}

		public bool GetNotifyChanges()
		{
			return this.notifyChanges;
		}

		public void SetNotifyChanges(bool value)
		{
			notifyChanges = value;
		}

		protected override void ClearItems()
		{
			var lockObject = syncRoot;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(lockObject, ref lockTaken);
				var array = new T1[Count];
				Items.CopyTo(array, 0);
				base.ClearItems();
				if (notifyChanges)
				{
					owner.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(lockObject);
				}
			}
		}

		protected override Guid GetKeyForItem(T1 item)
		{
			// Null items are rejected here, so they can never be inserted.
			Guard.DenyNull(item, "item");
			return item.Identifier;
		}

		protected override void InsertItem(int index, T1 item)
		{
			var lockObject = syncRoot;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(lockObject, ref lockTaken);
				base.InsertItem(index, item);
				if (notifyChanges)
				{
					owner.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item));
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(lockObject);
				}
			}
		}

		protected override void RemoveItem(int index)
		{
			var lockObject = syncRoot;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(lockObject, ref lockTaken);
				T1 removedItem = Items[index];
				base.RemoveItem(index);
				if (notifyChanges)
				{
					owner.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removedItem));
				}

			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(lockObject);
				}
			}
		}

		protected override void SetItem(int index, T1 item)
		{
			var lockObject = syncRoot;
			bool lockTaken = false;
			try
			{
				Monitor.Enter(lockObject, ref lockTaken);
				T1 replacedItem = Items[index];
				base.SetItem(index, item);
				if (notifyChanges)
				{
					owner.RaiseCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, item, replacedItem));
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(lockObject);
				}
			}
		}
	}

	protected partial class ItemsBinding : CodabixEntityObjectBinding
	{
		protected override void OnBound(EventArgs e)
		{
			// Matches items to node children by identifier. Each matched item is rebound and moved
			// to the next position: if child 0's item sits at index 2, it is removed and
			// reinserted at 0. Children with no item get a new item, which is bound, loaded and
			// inserted. Items without a matching child end up after all matched ones.
			if (TryGetEntity<CodabixEntityCollection<T>>(out var entity))
			{
				var service = Service;
				var node = Node;
				var items = entity.items;
				var position = 0;
				var children = node.Children;
				for (int i = children.Count, j = 0; j < i; j++)
				{
					var childNode = children[j];
					var childIdentifier = childNode.Identifier.Global;
					if (items.Contains(childIdentifier))
					{
						var item = items[childIdentifier];
						item.Binding.Bind(service, childNode);
						if (items.IndexOf(item) != position)
						{
							items.Remove(childIdentifier);
							items.Insert(position, item);
						}
						++position;
					}
					else
					{
						var item = entity.CreateItem(childNode);
						if (item != null)
						{
							item.Binding.Bind(service, childNode);
							item.Load();
							items.Insert(position++, item);
						}
					}
				}
			}
			base.OnBound(e);
		}

		protected override void OnUnbound(EventArgs e)
		{
			if (TryGetEntity<CodabixEntityCollection<T>>(out var entity))
			{
				var items = entity.items;
				for (int i = items.Count, j = 0; j < i; j++)
				{
					items[j].Binding.Unbind();
				}
			}
			base.OnUnbound(e);
		}

		/// <summary>
		/// Items resume first when recursive. Then, for an active binding, handlers are attached by
		/// mode: OneWayToNode and TwoWay push list changes to the node, while OneWay and TwoWay
		/// pull node child changes into the list.
		/// </summary>
		protected override void ResumeCore(bool recursive)
		{
			if (TryGetEntity<CodabixEntityCollection<T>>(out var entity))
			{
				if (recursive)
				{
					var items = entity.items;
					for (int i = items.Count, j = 0; j < i; j++)
					{
						items[j].Binding.Resume(recursive);
					}
				}
				if (IsActive)
				{
					var mode = UsedMode;
					if (mode == CodabixEntityBindingMode.OneWayToNode || mode == CodabixEntityBindingMode.TwoWay)
					{
						entity.CollectionChanged += new NotifyCollectionChangedEventHandler(OnEntityCollectionChanged);
					}
					if (mode == CodabixEntityBindingMode.OneWay || mode == CodabixEntityBindingMode.TwoWay)
					{
						Node.ChildrenChanged += new EventHandler<ICodabixNode, CodabixNodeChildrenChangedEventArgs>(OnNodeChildrenChanged);
					}
				}
			}
			base.ResumeCore(recursive);
		}

		/// <summary>
		/// Mirrors ResumeCore. A fresh delegate for the same method and target compares equal, so
		/// it removes the handler attached there.
		/// </summary>
		protected override void SuspendCore(bool recursive)
		{
			if (TryGetEntity<CodabixEntityCollection<T>>(out var entity))
			{
				if (recursive)
				{
					var items = entity.items;
					for (int i = items.Count, j = 0; j < i; j++)
					{
						items[j].Binding.Suspend(recursive);
					}
				}
				if (IsActive)
				{
					var mode = UsedMode;
					if (mode == CodabixEntityBindingMode.OneWayToNode || mode == CodabixEntityBindingMode.TwoWay)
					{
						entity.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnEntityCollectionChanged);
					}
					if (mode == CodabixEntityBindingMode.OneWay || mode == CodabixEntityBindingMode.TwoWay)
					{
						Node.ChildrenChanged -= new EventHandler<ICodabixNode, CodabixNodeChildrenChangedEventArgs>(OnNodeChildrenChanged);
					}
				}
			}
			base.SuspendCore(recursive);
		}

		private void OnEntityCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (TryGetEntity<CodabixEntityCollection<T>>(out var entity))
			{
				// Suspending detaches both handlers, so node changes caused by Delete or Save here
				// do not re-enter OnNodeChildrenChanged. Resume in finally reattaches them even if
				// a save throws.
				Suspend();
				try
				{
					using (var writeLock = Service.LockWrite())
					{
						// For a Replace, the old item is deleted before the new one is saved.
						var oldItems = e.OldItems;
						if (oldItems != null)
						{
							for (int i = oldItems.Count, j = 0; j < i; j++)
							{
								((T)oldItems[j]).Delete();
							}
						}
						var newItems = e.NewItems;
						if (newItems != null)
						{
							for (int k = newItems.Count, l = 0; l < k; l++)
							{
								((T)newItems[l]).Save();
							}
						}
					}
				}
				finally
				{
					Resume();
				}
			}
		}

		private void OnNodeChildrenChanged(ICodabixNode sender, CodabixNodeChildrenChangedEventArgs e)
		{
			if (TryGetEntity<CodabixEntityCollection<T>>(out var entity))
			{
				var service = Service;
				var node = Node;
				// Suspending detaches the list handler, so inserting items here does not trigger
				// the node-side Delete or Save of OnEntityCollectionChanged.
				Suspend();
				try
				{
					using (service.LockWrite())
					{
						var items = entity.items;
						//remove old
						var remove = e.Removed;
						for (int i = remove.Count, l = 0; l < i; l++)
						{
							var identifier = remove[l].Identifier.Global;
							if (items.Contains(identifier))
							{
								var item = items[identifier];
								item.Binding.Unbind();
								items.Remove(item);
							}
						}
						//append new
						var add = e.Added;
						var count = add.Count;
						// Node positions are made relative to the first current child: if
						// children[0].Position is 10 and an added node has Position 13, it goes to
						// index 3. When that index is past the end, the item is appended instead.
						var offset = 0L;
						var children = node.Children;
						if (children.Count > 0)
						{
							offset = children[0].Position;
						}
						for (int k = 0; k < add.Count; k++)
						{
							var childNode = add[k];
							var item = entity.CreateItem(childNode);
							if (item != null)
							{
								item.Binding.Bind(service, childNode);
								item.Load();
								var position = (int)(childNode.Position - offset);
								if (position > items.Count)
								{
									items.Add(item);
								}
								else
								{
									items.Insert(position, item);
								}
								// a node added by a user becomes a whole item: its member nodes are created
								item.Save();
							}
						}
					}
				}
				finally
				{
					Resume();
				}
			}
		}
	}
}
