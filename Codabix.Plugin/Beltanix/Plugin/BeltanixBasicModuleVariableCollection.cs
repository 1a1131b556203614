using System.Collections.Specialized;
using System.ComponentModel;
using Beltanix.EntityModel;


#pragma warning disable CA1002 // Do not expose generic lists

namespace Beltanix.Plugin
{
    /// <summary>
    /// Represents a collection of variable instances, typically associated with a channel.
    /// Intended to be reused across both device and exchange channel definitions.
    /// </summary>
    [BeltanixEntity(Name = "Variables", KeyType = BeltanixEntityKeyType.Unique,
        Description = "Defines the different variables associated with the channel.")]
    public class BeltanixBasicModuleVariableCollection<T>
        : BeltanixEntityObjectCollection<T>, INotifyPropertyChangingRecursive, INotifyPropertyChangedRecursive, INotifyCollectionChangedRecursive
        where T : BeltanixBasicModuleVariable<T>
    {

        /// <summary>
        /// Occurs recursively when a structural change occurs in either a child collection or one of its members.
        /// </summary>
        public event NotifyCollectionChangedRecursiveEventHandler CollectionChangedRecursive;

        /// <summary>
        /// Occurs recursively when a property change occurs in either a child collection or one of its members.
        /// </summary>
        public event PropertyChangedRecursiveEventHandler PropertyChangedRecursive;

        /// <summary>
        /// Occurs recursively before a property change occurs in either a child collection or one of its members.
        /// </summary>
        public event PropertyChangingRecursiveEventHandler PropertyChangingRecursive;


        /// <summary>
        /// Null when the parent is not a variable collection of the same type, which ends the
        /// upward bubbling of recursive events.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
        private BeltanixBasicModuleVariableCollection<T> ParentCollection => Parent as BeltanixBasicModuleVariableCollection<T>;


        /// <summary>
        /// Raises the <see cref="BeltanixEntityObjectCollection{T}.CollectionChanged"/> event.
        /// </summary>
        /// <param name="e"> Event arguments. </param>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // The local CollectionChanged fires first. The recursive args are built once here and
            // forwarded unchanged to every ancestor.
            base.OnCollectionChanged(e);

            var recursiveArgs = NotifyCollectionChangedRecursiveEventArgs.From(sender: this, args: e);

            OnCollectionChangedRecursive(e: recursiveArgs);
        }

        /// <summary>
        /// Raises the <see cref="CollectionChangedRecursive"/> event.
        /// </summary>
        /// <param name="e"> Event arguments. </param>
        protected virtual void OnCollectionChangedRecursive(NotifyCollectionChangedRecursiveEventArgs e)
        {
            // Own handlers run before the parent's, so changed notifications travel from the
            // changed collection up to the root.
            if (CollectionChangedRecursive != null) CollectionChangedRecursive(sender: this, e: e);

            // Recursion stops at the first ancestor that is not a collection of this type.
            ParentCollection?.OnCollectionChangedRecursive(e);
        }

        /// <summary>
        /// Raises the <see cref="BeltanixEntityObjectCollection{T}.PropertyChanged"/> event.
        /// </summary>
        /// <param name="e"> Event arguments. </param>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // As with collection changes, local subscribers hear of the change before the
            // recursive chain is raised.
            OnPropertyChangedRecursive(e: PropertyChangedRecursiveEventArgs.From(sender: this, args: e));
        }

        /// <summary>
        /// Raises the <see cref="PropertyChangedRecursive"/> event.
        /// </summary>
        /// <param name="e"> Event arguments. </param>
        protected virtual void OnPropertyChangedRecursive(PropertyChangedRecursiveEventArgs e)
        {
            if (PropertyChangedRecursive != null) PropertyChangedRecursive(sender: this, e: e);

            ParentCollection?.OnPropertyChangedRecursive(e);
        }

        /// <summary>
        /// Raises the <see cref="BeltanixEntityObjectCollection{T}.PropertyChanging"/> event.
        /// </summary>
        /// <param name="e"> Event arguments. </param>
        protected override void OnPropertyChanging(PropertyChangingEventArgs e)
        {
            // The recursive changing notification is raised before the local PropertyChanging, the
            // reverse of the order used for changed events.
            OnPropertyChangingRecursive(e: PropertyChangingRecursiveEventArgs.From(sender: this, args: e));

            base.OnPropertyChanging(e);
        }

        /// <summary>
        /// Raises the <see cref="PropertyChangingRecursive"/> event.
        /// </summary>
        /// <param name="e"> Event arguments. </param>
        protected virtual void OnPropertyChangingRecursive(PropertyChangingRecursiveEventArgs e)
        {
            // Ancestors are notified first, from the root down to this collection, so outer
            // listeners see a pending change before inner ones. This mirrors the changed order.
            ParentCollection?.OnPropertyChangingRecursive(e);

            if (PropertyChangingRecursive != null) PropertyChangingRecursive(sender: this, e: e);
        }
    }
}

#pragma warning restore CA1002
