using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics;
using Codabix.EntityModel;

namespace Codabix.Plugin
{
    /// <summary>
    /// Represents a variable collection of variables object of a channel.
    /// </summary>
    /// <typeparam name="T">Type of the variable contained in the collection.</typeparam>
    [CodabixEntity(Name = "Variables", Description = "Defines the different variables associated with the channel.", KeyType = CodabixEntityKeyType.Name)]
    public class CodabixBasicModuleVariableCollection<T> : CodabixEntityObjectCollection<T>, INotifyCollectionChangedRecursive, INotifyPropertyChangedRecursive, INotifyPropertyChangingRecursive where T : CodabixBasicModuleVariable<T>
    {
        /// <summary>
        /// Occurs when the collection changes recursively.
        /// </summary>
        public event NotifyCollectionChangedRecursiveEventHandler? CollectionChangedRecursive;
        /// <summary>
        /// Occurs when a property value changes recursively.
        /// </summary>
        public event PropertyChangedRecursiveEventHandler? PropertyChangedRecursive;
        /// <summary>
        /// Occurs before a property value changes recursively.
        /// </summary>
        public event PropertyChangingRecursiveEventHandler? PropertyChangingRecursive;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private CodabixBasicModuleVariableCollection<T>? ParentCollection => base.Parent as CodabixBasicModuleVariableCollection<T>;
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            var r = NotifyCollectionChangedRecursiveEventArgs.From(this, e);
            OnCollectionChangedRecursive(r);
        }
        /// <summary>
        /// Raises the <see cref="CollectionChangedRecursive"/> event.
        /// </summary>
        /// <param name="e"> An object that contains event data.</param>
        protected virtual void OnCollectionChangedRecursive(NotifyCollectionChangedRecursiveEventArgs e)
        {
            this.CollectionChangedRecursive?.Invoke(this, e);
            ParentCollection?.OnCollectionChangedRecursive(e);
        }
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            var r = PropertyChangedRecursiveEventArgs.From(this, e);
            OnPropertyChangedRecursive(r);
        }
        /// <summary>
        /// Raises the <see cref="PropertyChangedRecursive"/> event.
        /// </summary>
        /// <param name="e"> An object that contains the event data.</param>
        protected virtual void OnPropertyChangedRecursive(PropertyChangedRecursiveEventArgs e)
        {
            this.PropertyChangedRecursive?.Invoke(this, e);
            ParentCollection?.OnPropertyChangedRecursive(e);
        }
        protected override void OnPropertyChanging(PropertyChangingEventArgs e)
        {
            var r = PropertyChangingRecursiveEventArgs.From(this, e);
            OnPropertyChangingRecursive(r);
            base.OnPropertyChanging(e);
        }
        /// <summary>
        /// Raises the <see cref="PropertyChangingRecursive"/> event.
        /// </summary>
        /// <param name="e">An object that contains the event data.</param>
        protected virtual void OnPropertyChangingRecursive(PropertyChangingRecursiveEventArgs e)
        {
            ParentCollection?.OnPropertyChangingRecursive(e);
            this.PropertyChangingRecursive?.Invoke(this, e);
        }
    }
    [CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.ReadValue | CodabixNodeOperationAccess.WriteValue | CodabixNodeOperationAccess.ReadHistoryValues)]
    [CodabixEntityWriteAccess(Include = CodabixNodePropertyAccess.EditableProperties, Exclude = CodabixNodePropertyAccess.Type | CodabixNodePropertyAccess.PathType | CodabixNodePropertyAccess.ValueType)]
    [CodabixEntity]
    public class CodabixBasicModuleVariable<T> : CodabixBasicModuleVariableCollection<T> where T : CodabixBasicModuleVariable<T>
    {
        /// <summary>
        /// Gets or sets the variable path defining the address in the external world.
        /// </summary>
        [CodabixEntity]
        public string? Path
        {
            get => GetValue<string>(nameof(Path), default);
            set => SetValue(nameof(Path), value);
        }
        /// <summary>
        /// Gets the entity type directly from the bound node. If the binding is not
        /// <see cref="CodabixEntityBinding.IsBound"/>, the <see cref="EntityType"/> property is returned.
        /// </summary>
        protected CodabixEntityType GetEntityTypeDirectly()
        {
            var binding = Binding;

            if (binding.IsBound)
            {
                var node = binding.Node;
                return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }
            // the entity object's own type (EntityType is overridden with this method: it must not be called virtually here);
            // a variable without child variables is a value node
            var type = base.EntityType;
            return Count == 0 && type.NodeType.IsFolderNode() ? CodabixEntityType.GetType(CodabixNodeType.Variable, type.PathType, type.ValueType ?? CodabixTypes.String) : type;
        }
    }
}
