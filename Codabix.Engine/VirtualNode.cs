/*
 * Presents a TreeNode as an ICodabixNode seen through a chain of virtual link sources, which are
 * recorded as source identifiers in its identifier. Most members forward straight to the wrapped
 * node. Members that hand back nodes (Children, RealChildren, Parent, FindNode results and
 * ChildrenChanged event arguments) wrap those nodes in new VirtualNode instances that carry the
 * source identifiers along, so navigation stays inside the same virtual view. Parent uses the last
 * recorded source identifier to step back out through the link it came from, and GetNodePath
 * builds its path from that parent chain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvirix;
using Codabix;
using Codabix.Collections.Specialized;

internal sealed partial class VirtualNode : ICodabixNode
{
    private readonly NodeStore _store;

    /// <summary>
    /// The real node behind this view. Value, configuration and registration members all delegate
    /// to it.
    /// </summary>
    private readonly TreeNode _sourceNode;

    /// <summary>
    /// Holds the source node's local and global identifiers plus the chain of link source
    /// identifiers. An empty chain means the node is not being viewed through any link.
    /// </summary>
    private readonly CodabixVirtualNodeIdentifier _identifier;

    /// <summary>
    /// Pairs each handler passed to the ChildrenChanged add accessor with the wrapping lambda
    /// actually subscribed on the source node, so the remove accessor can detach the right wrapper.
    /// Access is guarded by locking on the list itself.
    /// </summary>
    private readonly List<(Codabix.EventHandler<ICodabixNode, CodabixNodeChildrenChangedEventArgs>, Codabix.EventHandler<ICodabixNode, CodabixNodeChildrenChangedEventArgs>)> _childrenChangedRegister =
        new List<(Codabix.EventHandler<ICodabixNode, CodabixNodeChildrenChangedEventArgs>, Codabix.EventHandler<ICodabixNode, CodabixNodeChildrenChangedEventArgs>)>();

    /// <summary>
    /// The source node must have an identifier, because its local and global parts are copied into
    /// the virtual identifier; otherwise an ArgumentException is thrown.
    /// </summary>
    public VirtualNode(NodeStore store, TreeNode sourceNode, CodabixNodeIdentifierReadOnlyCollection identifiers)
    {
        Guard.DenyNull(store, nameof(store), false);
        Guard.DenyNull(sourceNode, nameof(sourceNode), false);
        Guard.DenyNull(identifiers, nameof(identifiers), false);

        if (sourceNode.Identifier == null)
        {
            throw new ArgumentException();
        }
        
        _store = store;
        _sourceNode = sourceNode;
        _identifier = new CodabixVirtualNodeIdentifier(sourceNode.Identifier.Local, sourceNode.Identifier.Global, identifiers);
    }

    #region -- Public methods --

    public ICodabixNode FindNode(CodabixNodeQueryIdentifier identifier, CodabixFindNodeOptions options = CodabixFindNodeOptions.NoException)
    {
        // The chain is copied into a mutable list and passed to FindNodeStatic. The result's
        // identifier collection is then built from whatever the list holds after the search.
        var identifiers = _identifier.SourceIdentifiers.ToList();

        // The throw flag is the inverse of NoException, so with the default options no exception
        // is requested. The path output is not used.
        var sourceNode = _sourceNode.FindNodeStatic(identifier, out CodabixNodePath path, identifiers, !options.IsSet(CodabixFindNodeOptions.NoException));
        if (sourceNode != null)
        {
            return new VirtualNode(_store, sourceNode, new CodabixNodeIdentifierReadOnlyCollection(identifiers));
        }

        return null;
    }

    public CodabixNodePath GetNodePath()
    {
        // With no link chain this node is the source node seen directly, so the source's own path
        // applies.
        if (_identifier.SourceIdentifiers.Count == 0)
        {
            return ((ICodabixNode)_sourceNode).GetNodePath();
        }

        // Otherwise the names are collected by walking the virtual Parent chain up to the root, so
        // the path runs through link sources instead of the real ancestors. Example: C is a child
        // of D, reached through link L under root R. The walk yields C, L, R, and after reversing
        // the path is R/L/C.
        var identifiers = new List<string>();

        var o = (ICodabixNode)this;
        while (o != null)
        {
            identifiers.Add(o.Name);
            o = o.Parent;
        }

        identifiers.Reverse();

        return new CodabixNodePath(true, identifiers);
    }

    /// <summary>
    /// Commands, readers, writers and converters are registered on the source node, so they are
    /// shared by every virtual view of that node.
    /// </summary>
    public void RegisterCommand(ICodabixNodeCommand command) => ((ICodabixNode)_sourceNode).RegisterCommand(command);

    public void RegisterReader(ICodabixNodeReader reader) => ((ICodabixNode)_sourceNode).RegisterReader(reader);

    public void RegisterReader(ICodabixNodeReader reader, int order) => ((ICodabixNode)_sourceNode).RegisterReader(reader, order);

    public void RegisterValueConverter(ICodabixNodeValueConverter converter, int order) => ((ICodabixNode)_sourceNode).RegisterValueConverter(converter, order);

    public void RegisterWriter(ICodabixNodeWriter writer) => ((ICodabixNode)_sourceNode).RegisterWriter(writer);

    public void RegisterWriter(ICodabixNodeWriter writer, int order) => ((ICodabixNode)_sourceNode).RegisterWriter(writer, order);

    public bool UnregisterCommand(ICodabixNodeCommand command) => ((ICodabixNode)_sourceNode).UnregisterCommand(command);

    public bool UnregisterReader(ICodabixNodeReader reader) => ((ICodabixNode)_sourceNode).UnregisterReader(reader);

    public bool UnregisterReader(ICodabixNodeReader reader, int order) => ((ICodabixNode)_sourceNode).UnregisterReader(reader, order);

    public bool UnregisterValueConverter(ICodabixNodeValueConverter converter, int order) => ((ICodabixNode)_sourceNode).UnregisterValueConverter(converter, order);

    public bool UnregisterWriter(ICodabixNodeWriter writer) => ((ICodabixNode)_sourceNode).UnregisterWriter(writer);

    public bool UnregisterWriter(ICodabixNodeWriter writer, int order) => ((ICodabixNode)_sourceNode).UnregisterWriter(writer, order);

    public override string ToString() => _sourceNode.ToString();
    #endregion -- Public methods --

    #region -- Public properties --

    /// <summary>
    /// Forwarded unchanged, so the sender is whatever the source node raises, not this wrapper.
    /// ChildrenChanged is handled differently.
    /// </summary>
    public event Codabix.EventHandler<ICodabixNode, CodabixNodeValueChangedEventArgs> ValueChanged
    {
        add => ((ICodabixNode)_sourceNode).ValueChanged += value;
        remove => ((ICodabixNode)_sourceNode).ValueChanged -= value;
    }

    public event Codabix.EventHandler<ICodabixNode, CodabixNodePropertyChangedEventArgs> PropertyChanged
    {
        add => ((ICodabixNode)_sourceNode).PropertyChanged += value;
        remove => ((ICodabixNode)_sourceNode).PropertyChanged -= value;
    }

    public event Codabix.EventHandler<ICodabixNode, CodabixNodeChildrenChangedEventArgs> ChildrenChanged
    {
        add
        {
            if (value != null)
            {
                // Re-raises the event with this wrapper as sender. Added, removed and moved nodes
                // are wrapped with the same link chain, and NodeLock and MoveDirection pass
                // through. The casts assume the source reports TreeNode instances.
                Codabix.EventHandler<ICodabixNode, CodabixNodeChildrenChangedEventArgs> g = (o, args) =>
                {
                    value(this,
                        new CodabixNodeChildrenChangedEventArgs(args.NodeLock, args.Added.SelectList(n => (ICodabixNode)new VirtualNode(_store, (TreeNode)n, _identifier.SourceIdentifiers)),
                            args.Removed.SelectList(n => (ICodabixNode)new VirtualNode(_store, (TreeNode)n, _identifier.SourceIdentifiers)), args.Moved.SelectList(n => (ICodabixNode)new VirtualNode(_store, (TreeNode)n, _identifier.SourceIdentifiers)), args.MoveDirection));
                };

                // The pair is recorded before subscribing, so a later remove can find it.
                lock (_childrenChangedRegister)
                {
                    _childrenChangedRegister.Add((value, g));
                }

                ((ICodabixNode)_sourceNode).ChildrenChanged += g;
            }
        }

        remove
        {
            if (value != null)
            {
                Codabix.EventHandler<ICodabixNode, CodabixNodeChildrenChangedEventArgs> g = null;
                lock (_childrenChangedRegister)
                {
                    // Only the first matching entry is removed. If a handler was added twice, each
                    // remove detaches one of its wrappers.
                    var i = _childrenChangedRegister.FindIndex(o => o.Item1 == value);
                    if (i >= 0)
                    {
                        g = _childrenChangedRegister[i].Item2;
                        _childrenChangedRegister.RemoveAt(i);
                    }
                }

                // If the handler was never added, nothing is unsubscribed.
                if (g != null)
                {
                    ((ICodabixNode)_sourceNode).ChildrenChanged -= g;
                }
            }
        }
    }

    /// <summary>
    /// Wraps each child with the same link chain, so every read creates new wrapper objects.
    /// </summary>
    public IReadOnlyList<ICodabixNode> Children => ((ICodabixNode)_sourceNode).Children.SelectList(o => new VirtualNode(_store, (TreeNode)o, _identifier.SourceIdentifiers));

    public string Description => ((ICodabixNode)_sourceNode).Description;

    public string DisplayName => ((ICodabixNode)_sourceNode).DisplayName;

    public string Format => ((ICodabixNode)_sourceNode).Format;

    public int? HistoryInterval => ((ICodabixNode)_sourceNode).HistoryInterval;

    public CodabixNodeHistoryOptions HistoryOptions => ((ICodabixNode)_sourceNode).HistoryOptions;

    public double? HistoryResolution => ((ICodabixNode)_sourceNode).HistoryResolution;

    public double? Hysteresis => ((ICodabixNode)_sourceNode).Hysteresis;

    /// <summary>
    /// Returns the virtual identifier, not the source node's own, so the link chain stays attached
    /// to the node.
    /// </summary>
    public CodabixNodeIdentifier Identifier => _identifier;

    public bool IsDetached => ((ICodabixNode)_sourceNode).IsDetached;

    public bool IsReadOnly => ((ICodabixNode)_sourceNode).IsReadOnly;

    public string Location => ((ICodabixNode)_sourceNode).Location;

    public double? MinValue => ((ICodabixNode)_sourceNode).MinValue;

    public long? MaxHistoryValues => ((ICodabixNode)_sourceNode).MaxHistoryValues;

    public long? MaxHistoryAge => ((ICodabixNode)_sourceNode).MaxHistoryAge;

    public double? MaxValue => ((ICodabixNode)_sourceNode).MaxValue;

    public int? MaxValueAge => ((ICodabixNode)_sourceNode).MaxValueAge;

    public string Name => ((ICodabixNode)_sourceNode).Name;

    public CodabixNodeOperationAccess OperationAccess => ((ICodabixNode)_sourceNode).OperationAccess;

    public ICodabixNode Parent
    {
        get
        {
            // A null real parent means the source node is a root, and null is returned.
            var sourceNode = ((ICodabixNode)_sourceNode).Parent;
            if (sourceNode != null)
            {
                if (_identifier.SourceIdentifiers.Count > 0)
                {
                    // The last identifier in the chain is the link source that led into this part
                    // of the tree.
                    var identifier = _identifier.SourceIdentifiers[_identifier.SourceIdentifiers.Count - 1];

                    // If that link source points at the real parent, the view steps back out
                    // through it: the link node is returned with the chain shortened by one.
                    var parentNode = sourceNode.VirtualLinkSources.FirstOrDefault(o => o.Identifier == identifier);
                    if (parentNode != null)
                    {
                        return new VirtualNode(_store, (TreeNode)parentNode, new CodabixNodeIdentifierReadOnlyCollection(_identifier.SourceIdentifiers.Take(_identifier.SourceIdentifiers.Count - 1).ToArray()));
                    }
                }

                // Otherwise the real parent is wrapped with the chain unchanged, staying inside
                // the linked subtree.
                return new VirtualNode(_store, (TreeNode)sourceNode, _identifier.SourceIdentifiers);
            }

            return null;
        }
    }

    public object Path => ((ICodabixNode)_sourceNode).Path;

    public CodabixType PathType => ((ICodabixNode)_sourceNode).PathType;

    public long Position => ((ICodabixNode)_sourceNode).Position;

    public CodabixNodePropertyAccess ReadPropertyAccess => ((ICodabixNode)_sourceNode).ReadPropertyAccess;

    /// <summary>
    /// Like Children, the real children are wrapped with the current link chain.
    /// </summary>
    public IReadOnlyList<ICodabixNode> RealChildren => ((ICodabixNode)_sourceNode).RealChildren.SelectList(o => new VirtualNode(_store, (TreeNode)o, _identifier.SourceIdentifiers));

    public int? RealHistoryInterval => ((ICodabixNode)_sourceNode).RealHistoryInterval;

    public CodabixNodeHistoryOptions RealHistoryOptions => ((ICodabixNode)_sourceNode).RealHistoryOptions;

    public double? RealHistoryResolution => ((ICodabixNode)_sourceNode).RealHistoryResolution;

    public long? RealMaxHistoryValues => ((ICodabixNode)_sourceNode).RealMaxHistoryValues;

    public long? RealMaxHistoryAge => ((ICodabixNode)_sourceNode).RealMaxHistoryAge;

    public object RealPath => ((ICodabixNode)_sourceNode).RealPath;

    public CodabixType RealPathType => ((ICodabixNode)_sourceNode).RealPathType;

    public double? RealScalingFactor => ((ICodabixNode)_sourceNode).RealScalingFactor;

    public double? RealScalingOffset => ((ICodabixNode)_sourceNode).RealScalingOffset;

    public CodabixNodeType RealType => ((ICodabixNode)_sourceNode).RealType;

    public string RealUnit => ((ICodabixNode)_sourceNode).RealUnit;

    public CodabixNodeValue RealValue => ((ICodabixNode)_sourceNode).RealValue;

    public CodabixType RealValueType => ((ICodabixNode)_sourceNode).RealValueType;

    public double? ScalingFactor => ((ICodabixNode)_sourceNode).ScalingFactor;

    public double? ScalingOffset => ((ICodabixNode)_sourceNode).ScalingOffset;

    public string Token => ((ICodabixNode)_sourceNode).Token;

    public CodabixNodeType Type => ((ICodabixNode)_sourceNode).Type;

    public string Unit => ((ICodabixNode)_sourceNode).Unit;

    public CodabixNodeValue Value => ((ICodabixNode)_sourceNode).Value;

    public CodabixType ValueType => ((ICodabixNode)_sourceNode).ValueType;

    /// <summary>
    /// Link destination and sources are returned as the source node reports them, without
    /// VirtualNode wrapping.
    /// </summary>
    public ICodabixNode VirtualLinkDestination => ((ICodabixNode)_sourceNode).VirtualLinkDestination;

    public IReadOnlyList<ICodabixNode> VirtualLinkSources => ((ICodabixNode)_sourceNode).VirtualLinkSources;

    public CodabixNodePropertyAccess WritePropertyAccess => ((ICodabixNode)_sourceNode).WritePropertyAccess;

    public IEnumerable<(ICodabixNodeReader, int)> NodeReaders => ((ICodabixNode)_sourceNode).NodeReaders;

    public IEnumerable<(ICodabixNodeWriter, int)> NodeWriters => ((ICodabixNode)_sourceNode).NodeWriters;
    #endregion -- Public properties --
}
