/*
 * Defines the "Methods" entity collection with integer keys, holding MethodEntity items. Each
 * standard collection, property-changed and property-changing notification is also raised as a
 * recursive event through RaiseRecursiveEvent. MethodEntity derives from the collection and
 * reports its entity type from its bound node when a binding exists.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Codabix;
using Codabix.EntityModel;

[CodabixEntity(Name = "Methods", KeyType = CodabixEntityKeyType.Integer, Description = "Defines the different methods associated with the channel.")]
internal partial class MethodCollection : CodabixEntityObjectCollection<MethodEntity>, INotifyPropertyChangingRecursive, INotifyPropertyChanging, INotifyPropertyChangedRecursive, INotifyPropertyChanged, INotifyCollectionChangedRecursive, INotifyCollectionChanged
{
    /// <summary>
    /// Recursive counterparts of the standard notifications; they are fed by the three overrides
    /// below.
    /// </summary>
    public event NotifyCollectionChangedRecursiveEventHandler CollectionChangedRecursive;

    public event PropertyChangedRecursiveEventHandler PropertyChangedRecursive;

    public event PropertyChangingRecursiveEventHandler PropertyChangingRecursive;

    /// <summary>
    /// The base collection event fires first, then the recursive copy is built from this collection
    /// and the same arguments.
    /// </summary>
    protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
        base.OnCollectionChanged(e);
        var args = NotifyCollectionChangedRecursiveEventArgs.From(this, e);
        RaiseRecursiveEvent(args);
    }

    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        var args = PropertyChangedRecursiveEventArgs.From(this, e);
        RaiseRecursiveEvent(args);
    }

    /// <summary>
    /// The order is reversed for "changing": the recursive event is raised before the base
    /// notification, so recursive listeners hear of the change first.
    /// </summary>
    protected override void OnPropertyChanging(PropertyChangingEventArgs e)
    {
        var args = PropertyChangingRecursiveEventArgs.From(this, e);
        RaiseRecursiveEvent(args);
        base.OnPropertyChanging(e);
    }
}

/// <summary>
/// Allows create, delete and write operations, and grants write access to the listed properties.
/// Unregistered and DiagnosticAccess are excluded.
/// </summary>
[CodabixEntity]
[CodabixEntityOperationAccess(Include = CodabixNodeOperationAccess.CreateNode
                                       | CodabixNodeOperationAccess.DeleteNode
                                       | CodabixNodeOperationAccess.WriteNode)]
[CodabixEntityWriteAccess(Include = CodabixNodePropertyAccess.BrowseAccess
                                   | CodabixNodePropertyAccess.ReadAccess
                                   | CodabixNodePropertyAccess.WriteAccess
                                   | CodabixNodePropertyAccess.UserAccess
                                   | CodabixNodePropertyAccess.Historizing
                                   | CodabixNodePropertyAccess.MonitorAccess,
                          Exclude = CodabixNodePropertyAccess.Unregistered
                                   | CodabixNodePropertyAccess.DiagnosticAccess)]
internal sealed class MethodEntity : MethodCollection
{
    /// <summary>
    /// When bound, the type is derived from the node's Type, PathType and ValueType; an unbound
    /// entity falls back to the base type.
    /// </summary>
    protected override CodabixEntityType EntityType
    {
        get
        {
            var binding = Binding;
            if (binding.IsBound)
            {
                var node = binding.Node;
                return CodabixEntityType.GetType(node.Type, node.PathType, node.ValueType);
            }

            return base.EntityType;
        }
    }
}
