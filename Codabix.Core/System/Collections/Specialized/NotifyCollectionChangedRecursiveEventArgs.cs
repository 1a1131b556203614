using System.Diagnostics;

namespace System.Collections.Specialized
{
    /// <summary>
    /// Provides data for the <see cref="System.Collections.Specialized.INotifyCollectionChanged.CollectionChanged"/> event. Also propagates the source-object.
    /// </summary>
    public class NotifyCollectionChangedRecursiveEventArgs : NotifyCollectionChangedEventArgs
    {
        /// <summary>
        /// Contains the source-object.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly object source;

        /// <summary>
        /// Initializes a new instance of the NotifyCollectionChangedEventArgs class that describes a reset change.
        /// </summary>
        /// <param name="source">The origin of the event.</param>
        /// <param name="action">The action that caused the event (must be Reset).</param>
        public NotifyCollectionChangedRecursiveEventArgs(object source, NotifyCollectionChangedAction action)
            : base(action)
        {
            Lorvirix.Guard.DenyNull(source, nameof(source));

            this.source = source;
        }

        /// <summary>
        /// Initializes a new instance of the NotifyCollectionChangedEventArgs class that describes a one-item change.
        /// </summary>
        /// <param name="source">The origin of the event.</param>
        /// <param name="action">The action that caused the event; can only be Reset, Add, Remove, or Move.</param>
        /// <param name="changedItem">The item that is affected by the change.</param>
        public NotifyCollectionChangedRecursiveEventArgs(object source, NotifyCollectionChangedAction action, object changedItem)
            : base(action, changedItem)
        {
            Lorvirix.Guard.DenyNull(source, nameof(source));

            this.source = source;
        }

        /// <summary>
        /// Initializes a new instance of the NotifyCollectionChangedEventArgs class that describes a one-item change.
        /// </summary>
        /// <param name="source">The origin of the event.</param>
        /// <param name="action">The action that caused the event.</param>
        /// <param name="changedItem">The item that is affected by the change.</param>
        /// <param name="index">The index where the change occurred.</param>
        public NotifyCollectionChangedRecursiveEventArgs(object source, NotifyCollectionChangedAction action, object changedItem, int index)
            : base(action, changedItem, index)
        {
            Lorvirix.Guard.DenyNull(source, nameof(source));

            this.source = source;
        }

        /// <summary>
        /// Initializes a new instance of the NotifyCollectionChangedEventArgs class that describes a multi-item change (or a reset).
        /// </summary>
        /// <param name="source">The origin of the event.</param>
        /// <param name="action">The action that caused the event.</param>
        /// <param name="changedItems">The items affected by the change.</param>
        public NotifyCollectionChangedRecursiveEventArgs(object source, NotifyCollectionChangedAction action, IList changedItems)
            : base(action, changedItems)
        {
            Lorvirix.Guard.DenyNull(source, nameof(source));

            this.source = source;
        }

        /// <summary>
        /// Initializes a new instance of the NotifyCollectionChangedEventArgs class that describes a multi-item change.
        /// </summary>
        /// <param name="source">The origin of the event.</param>
        /// <param name="action">The action that caused the event.</param>
        /// <param name="changedItems">The items affected by the change.</param>
        /// <param name="startingIndex">The index where the change occurred.</param>
        public NotifyCollectionChangedRecursiveEventArgs(object source, NotifyCollectionChangedAction action, IList changedItems, int startingIndex)
            : base(action, changedItems, startingIndex)
        {
            Lorvirix.Guard.DenyNull(source, nameof(source));

            this.source = source;
        }

        /// <summary>
        /// Initializes a new instance of the NotifyCollectionChangedEventArgs class that describes a one-item Replace event.
        /// </summary>
        /// <param name="source">The origin of the event.</param>
        /// <param name="action">Can only be a Replace action.</param>
        /// <param name="newItem">The new item replacing the original item.</param>
        /// <param name="oldItem">The original item that is replaced.</param>
        public NotifyCollectionChangedRecursiveEventArgs(object source, NotifyCollectionChangedAction action, object newItem, object oldItem)
            : base(action, newItem, oldItem)
        {
            Lorvirix.Guard.DenyNull(source, nameof(source));

            this.source = source;
        }

        /// <summary>
        /// Initializes a new instance of the NotifyCollectionChangedEventArgs class that describes a one-item Replace event.
        /// </summary>
        /// <param name="source">The origin of the event.</param>
        /// <param name="action">Can only be a Replace action.</param>
        /// <param name="newItem">The new item replacing the original item.</param>
        /// <param name="oldItem">The original item that is replaced.</param>
        /// <param name="index">The index of the item being replaced.</param>
        public NotifyCollectionChangedRecursiveEventArgs(object source, NotifyCollectionChangedAction action, object newItem, object oldItem, int index)
            : base(action, newItem, oldItem, index)
        {
            Lorvirix.Guard.DenyNull(source, nameof(source));

            this.source = source;
        }

        /// <summary>
        /// Initializes a new instance of the NotifyCollectionChangedEventArgs class that describes a multi-item Replace event.
        /// </summary>
        /// <param name="source">The origin of the event.</param>
        /// <param name="action">Can only be a Replace action.</param>
        /// <param name="newItems">The new items replacing the original items.</param>
        /// <param name="oldItems">The original items that are replaced.</param>
        public NotifyCollectionChangedRecursiveEventArgs(object source, NotifyCollectionChangedAction action, IList newItems, IList oldItems)
            : base(action, newItems, oldItems)
        {
            Lorvirix.Guard.DenyNull(source, nameof(source));

            this.source = source;
        }

        /// <summary>
        /// Initializes a new instance of the NotifyCollectionChangedEventArgs class that describes a multi-item Replace event.
        /// </summary>
        /// <param name="source">The origin of the event.</param>
        /// <param name="action">Can only be a Replace action.</param>
        /// <param name="newItems">The new items replacing the original items.</param>
        /// <param name="oldItems">The original items that are replaced.</param>
        /// <param name="startingIndex">The starting index of the items being replaced.</param>
        public NotifyCollectionChangedRecursiveEventArgs(object source, NotifyCollectionChangedAction action, IList newItems, IList oldItems, int startingIndex)
            : base(action, newItems, oldItems, startingIndex)
        {
            Lorvirix.Guard.DenyNull(source, nameof(source));

            this.source = source;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyCollectionChangedRecursiveEventArgs" /> class that describes a one-item Move event.
        /// </summary>
        /// <param name="source">The origin of the event.</param>
        /// <param name="action">Can only be a Move action.</param>
        /// <param name="changedItem">The item affected by the change.</param>
        /// <param name="index">The index where the change occurred.</param>
        /// <param name="oldIndex">The old index where the change occurred.</param>
        public NotifyCollectionChangedRecursiveEventArgs(object source, NotifyCollectionChangedAction action, object changedItem, int index, int oldIndex)
            : base(action, changedItem, index, oldIndex)
        {
            Lorvirix.Guard.DenyNull(source, nameof(source));

            this.source = source;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NotifyCollectionChangedRecursiveEventArgs" /> class that describes a multi-item Move event.
        /// </summary>
        /// <param name="source">The origin of the event.</param>
        /// <param name="action">Can only be a Move action.</param>
        /// <param name="changedItems">The items affected by the change.</param>
        /// <param name="index">The index where the change occurred.</param>
        /// <param name="oldIndex">The old index where the change occurred.</param>
        public NotifyCollectionChangedRecursiveEventArgs(object source, NotifyCollectionChangedAction action, IList changedItems, int index, int oldIndex)
            : base(action, changedItems, index, oldIndex)
        {
            Lorvirix.Guard.DenyNull(source, nameof(source));

            this.source = source;
        }

        /// <summary>
        /// Gets an object or a collection containing the event-source.
        /// </summary>
        public object Source
        {
            get => this.source;
        }

        /// <summary>
        /// Creates a new instance of <see cref="NotifyCollectionChangedRecursiveEventArgs"/> from the specified arguments.
        /// </summary>
        /// <param name="sender">The object that raised the event.</param>
        /// <param name="e">The event data.</param>
        /// <returns>A new instance of <see cref="NotifyCollectionChangedRecursiveEventArgs"/>.</returns>
        /// <exception cref="ArgumentNullException">When <paramref name="sender"/> or <paramref name="e"/> is <see langword="null"/>.</exception>
        /// <exception cref="NotSupportedException">When <see cref="NotifyCollectionChangedAction"/> is invalid or unknown.</exception>
        public static NotifyCollectionChangedRecursiveEventArgs From(object sender, NotifyCollectionChangedEventArgs e)
        {
            Lorvirix.Guard.DenyNull(sender, nameof(sender));
            Lorvirix.Guard.DenyNull(e, nameof(e));

            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                return new NotifyCollectionChangedRecursiveEventArgs(sender, e.Action);
            }

            if (e.Action == NotifyCollectionChangedAction.Move)
            {
                return new NotifyCollectionChangedRecursiveEventArgs(sender, e.Action, e.NewItems, e.NewStartingIndex, e.OldStartingIndex);
            }

            if (e.Action == NotifyCollectionChangedAction.Replace)
            {
                return new NotifyCollectionChangedRecursiveEventArgs(sender, e.Action, e.NewItems, e.OldItems, e.NewStartingIndex);
            }

            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                if (e.NewStartingIndex == -1)
                {
                    return new NotifyCollectionChangedRecursiveEventArgs(sender, e.Action, e.NewItems);
                }

                return new NotifyCollectionChangedRecursiveEventArgs(sender, e.Action, e.NewItems, e.NewStartingIndex);
            }

            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                if (e.OldStartingIndex == -1)
                {
                    return new NotifyCollectionChangedRecursiveEventArgs(sender, e.Action, e.OldItems);
                }

                return new NotifyCollectionChangedRecursiveEventArgs(sender, e.Action, e.OldItems, e.OldStartingIndex);
            }

            throw new NotSupportedException();
        }
    }
}

namespace System.Collections.Specialized
{
    /// <summary>
    /// Represents the method that handles a collection change of an object or of one of its descendants.
    /// </summary>
    public delegate void NotifyCollectionChangedRecursiveEventHandler(object sender, NotifyCollectionChangedRecursiveEventArgs e);

    /// <summary>
    /// Notifies listeners of collection changes of an object and of its descendants.
    /// </summary>
    public interface INotifyCollectionChangedRecursive
    {
        event NotifyCollectionChangedRecursiveEventHandler CollectionChangedRecursive;
    }
}
