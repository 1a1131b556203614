using Codabix;
using System;
using System.Collections.Generic;
using System.Linq;
using Lorvirix;

/// <summary>
/// The node of the engine's in-memory node tree: its properties, value, events and the lookups the node store,
/// the node lock sessions, the configuration API and the REST interface use. Every member expects the caller
/// to hold the node lock of the store (see <see cref="NodeStore"/>).
/// </summary>
internal sealed partial class TreeNode
{
    private readonly struct ValueConverterEntry
    {
        public ValueConverterEntry(ICodabixNodeValueConverter converter, int level)
        {
            Converter = converter;
            Level = level;
        }

        public ICodabixNodeValueConverter Converter { get; }

        public int Level { get; }
    }

    private string location;
    private int? maxValueAge;
    private bool isReadOnly;
    private object path;
    private CodabixType pathType;
    private byte[] securityCode;
    private CodabixNodePropertyAccess assignedProperties;
    private int pendingDeviceWrites;
    private TreeNode[] childrenSnapshot;
    private DateTime lastHistoryTimestamp;

    #region Identity and structure

    /// <summary>Gets whether this is the invisible container of the top-level nodes (it has no identifier).</summary>
    internal bool IsRoot => nodeId == null;

    internal NodeStore Store => nodeStore;

    internal long? GetId() => nodeId;

    internal Guid? GetGlobalId() => nodeGuid;

    /// <summary>Gets the local identifier (null for the root container).</summary>
    internal long? GetLocalId() => nodeId;

    /// <summary>Gets the parent node.</summary>
    internal TreeNode GetParent() => parent;

    /// <summary>Gets whether the node has been removed from the tree.</summary>
    internal bool IsDetached() => isRemoved;

    internal IEnumerable<TreeNode> GetNodes() => children.ToArray();

    /// <summary>Gets the (real) child nodes.</summary>
    internal IReadOnlyList<TreeNode> GetChildren() => children.ToArray();

    /// <summary>Gets this node and all its descendants (depth first, parents before children).</summary>
    internal IEnumerable<TreeNode> GetSelfAndDescendants()
    {
        var stack = new Stack<TreeNode>();
        stack.Push(this);
        while (stack.Count > 0)
        {
            var node = stack.Pop();
            yield return node;
            for (int i = node.children.Count - 1; i >= 0; i--)
            {
                stack.Push(node.children[i]);
            }
        }
    }

    /// <summary>Gets all descendants of this node (without the node itself).</summary>
    internal IReadOnlyList<TreeNode> GetDescendants() => GetSelfAndDescendants().Skip(1).ToArray();

    internal TreeNode GetLinkTarget() => linkTarget;

    /// <summary>Gets the node this node links to.</summary>
    internal TreeNode Template => linkTarget;

    /// <summary>Resolves a virtual link: gets the node whose value and properties this node stands for.</summary>
    internal TreeNode ResolveLink()
    {
        var node = this;
        for (int i = 0; node.linkTarget != null && i < 64; i++)
        {
            node = node.linkTarget;
        }

        return node;
    }

    internal IReadOnlyList<TreeNode> GetLinkSources() => linkedNodes.ToArray();

    internal IReadOnlyList<ICodabixNodeCommand> GetCommands() => commands.ToArray();

    internal IReadOnlyList<(ICodabixNodeReader Reader, int Level)> GetReaders() => readers.ToArray();

    internal IReadOnlyList<(ICodabixNodeWriter Writer, int Level)> GetWriters() => writers.ToArray();

    internal IReadOnlyList<ValueConverterEntryInfo> GetValueConverters() => valueConverters.Select(static e => new ValueConverterEntryInfo(e.Converter, e.Level)).ToArray();

    internal readonly record struct ValueConverterEntryInfo(ICodabixNodeValueConverter Converter, int Level);

    /// <summary>Gets the subscriptions of this node.</summary>
    internal List<NodeSubscription> GetSubscriptions() => subscriptions;

    /// <summary>Gets the innermost (last registered, highest level) node reader or null.</summary>
    internal ICodabixNodeReader GetInnermostReader() => readers.Count > 0 ? readers[readers.Count - 1].Reader : null;

    /// <summary>Gets the shortest interval of the subscriptions of this node (null: as fast as possible).</summary>
    internal int? GetShortestInterval()
    {
        if (subscriptions.Count == 0 || subscriptions.Any(static s => s.Interval == null))
        {
            return null;
        }

        return subscriptions.Min(static s => s.Interval!.Value);
    }

    /// <summary>Gets whether any subscription of this node asks for every value (not only changed ones).</summary>
    internal bool HasForceUpdateSubscription() => subscriptions.Any(static s => s.ForceUpdate);

    internal static bool IsNameEqual(string name1, string name2) => string.Equals(name1, name2, StringComparison.Ordinal);

    internal ReadOnlyMemory<byte> GetSecurityCode() => securityCode ?? Array.Empty<byte>();

    internal byte[] GetSecurityCodeBytes() => securityCode;

    internal CodabixNodePropertyAccess AssignedProperties => assignedProperties;

    internal CodabixNodeOperationAccess AccessLevel => operationAccess;

    /// <summary>Gets whether a value written to this node is still being processed by its node writers (devices).</summary>
    internal bool IsWritingValue => pendingDeviceWrites > 0;

    #endregion

    #region Property getters (used by the session and the configuration API)

    /// <summary>Gets the operation access.</summary>
    internal CodabixNodeOperationAccess GetOperationAccess() => IsReadOnly ? operationAccess & ~CodabixNodeOperationAccess.WriteNodeValue : operationAccess;

    /// <summary>Gets the name.</summary>
    internal string GetName() => name;

    /// <summary>Gets the display name.</summary>
    internal string GetDisplayName() => displayName;

    /// <summary>Gets the description.</summary>
    internal string GetDescription() => description;

    /// <summary>Gets the format.</summary>
    internal string GetFormat() => valueFormat;

    /// <summary>Gets the node type.</summary>
    internal CodabixNodeType GetNodeType() => nodeType;

    /// <summary>Gets the effective node type (the type of the linked node for a virtual link).</summary>
    internal CodabixNodeType GetEffectiveNodeType() => ResolveLink().nodeType;

    /// <summary>Gets the declared value type.</summary>
    internal CodabixType GetDeclaredValueType() => valueType;

    /// <summary>Gets the effective value type (the type of the linked node for a virtual link).</summary>
    internal CodabixType GetValueType() => ResolveLink().valueType;

    /// <summary>Gets the path (the device address of the node).</summary>
    internal object GetPath() => path;

    /// <summary>Gets the path type.</summary>
    internal CodabixType GetPathType() => pathType;

    /// <summary>Gets the current value.</summary>
    internal CodabixNodeValue GetStoredValue() => currentValue;

    internal CodabixNodeValue GetCurrentValue() => ResolveLink().currentValue;

    internal object GetRawValue() => ResolveLink().currentValue?.Value;

    #endregion

    #region Lookups

    /// <summary>Finds the direct child with the specified name.</summary>
    internal TreeNode FindChild(string childName, bool ignoreCase)
    {
        foreach (var child in children)
        {
            if (string.Equals(child.name, childName, ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
            {
                return child;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds the node with the local identifier <paramref name="localId"/> below this node for a virtual identifier path:
    /// when this node is a virtual link, the node is searched below the linked node and this node is recorded in
    /// <paramref name="identifiers"/>.
    /// </summary>
    internal TreeNode FindInVirtualPath(long localId, out CodabixNodePath nodePath, List<CodabixNodeIdentifier> identifiers, bool mustBeDescendant)
    {
        nodePath = null;
        var start = this;
        if (!IsRoot && linkTarget != null)
        {
            identifiers?.Add(identifier);
            start = ResolveLink();
        }

        var found = nodeStore.FindById(localId);
        if (found == null || found.isRemoved)
        {
            return null;
        }

        if (mustBeDescendant && !start.IsRoot && !ReferenceEquals(found, start) && !found.IsDescendantOf(start))
        {
            return null;
        }

        nodePath = found.nodePath;
        return found;
    }

    /// <summary>Raises <see cref="PropertyChanged"/>.</summary>
    internal void RaisePropertyChanged(CodabixNodePropertyChangedEventArgs args)
    {
        RaiseEvent(propertyChangedHandlers, args);
    }

    internal bool IsDescendantOf(TreeNode ancestor)
    {
        for (var p = parent; p != null; p = p.parent)
        {
            if (ReferenceEquals(p, ancestor))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Finds a node relative to this node: local and global identifiers are looked up among the descendants (any node
    /// for the root container), absolute paths from the root container and relative paths from this node.
    /// </summary>
    internal TreeNode FindNodeStatic(CodabixNodeQueryIdentifier queryIdentifier, out CodabixNodePath foundPath, List<CodabixNodeIdentifier> identifiers, bool throwIfNotFound)
        => FindNodeCore(queryIdentifier, CodabixFindNodeOptions.FollowVirtualLinks | CodabixFindNodeOptions.Recursive, out foundPath, identifiers, throwIfNotFound);

    internal TreeNode Query(CodabixNodeQueryIdentifier queryIdentifier, out CodabixNodePath foundPath, List<CodabixNodeIdentifier> identifiers, bool throwIfNotFound)
        => FindNodeStatic(queryIdentifier, out foundPath, identifiers, throwIfNotFound);

    internal TreeNode Query(CodabixNodeQueryIdentifier queryIdentifier, bool throwIfNotFound)
        => FindNodeStatic(queryIdentifier, out _, null, throwIfNotFound);

    internal TreeNode QueryNode(CodabixNodeQueryIdentifier queryIdentifier, bool throwIfNotFound)
        => FindNodeStatic(queryIdentifier, out _, null, throwIfNotFound);

    internal TreeNode FindDescendant(CodabixNodeQueryIdentifier queryIdentifier, out CodabixNodePath foundPath, List<CodabixNodeIdentifier> identifiers, bool throwIfNotFound)
        => FindNodeStatic(queryIdentifier, out foundPath, identifiers, throwIfNotFound);

    /// <summary>The <see cref="ICodabixNode.FindNode"/> of the tree (the session's FindNode starts at the root container).</summary>
    internal ICodabixNode FindNodeInTree(CodabixNodeQueryIdentifier queryIdentifier, CodabixFindNodeOptions options)
    {
        return FindNodeCore(queryIdentifier, options, out _, null, options.IsSet(CodabixFindNodeOptions.ThrowIfNotFound));
    }

    private TreeNode FindNodeCore(CodabixNodeQueryIdentifier queryIdentifier, CodabixFindNodeOptions options, out CodabixNodePath foundPath, List<CodabixNodeIdentifier> identifiers, bool throwIfNotFound)
    {
        foundPath = null;
        if (queryIdentifier is null)
        {
            if (throwIfNotFound)
            {
                throw new ArgumentNullException(nameof(queryIdentifier));
            }

            return null;
        }

        TreeNode found = null;
        switch (queryIdentifier.Value)
        {
            case long localId:
                found = FilterDescendant(nodeStore.FindById(localId));
                break;
            case Guid globalId:
                found = FilterDescendant(nodeStore.FindByGuid(globalId));
                break;
            case CodabixNodePath nodePathValue:
                found = ResolvePath(nodePathValue, options, identifiers);
                break;
            case string text:
                found = ResolvePath(new CodabixNodePath(text), options, identifiers);
                break;
            case IEnumerable<long> virtualIds:
                {
                    TreeNode current = nodeStore.GetRootNode();
                    foreach (var id in virtualIds)
                    {
                        current = current?.FindInVirtualPath(id, out _, identifiers, false);
                    }
                    found = current == null ? null : FilterDescendant(current);
                    break;
                }
        }

        if (found == null)
        {
            if (throwIfNotFound)
            {
                throw new ArgumentException("The node '" + queryIdentifier + "' was not found below " + this + ".");
            }

            return null;
        }

        foundPath = found.nodePath;
        return found;
    }

    private TreeNode FilterDescendant(TreeNode node)
    {
        if (node == null || node.isRemoved)
        {
            return null;
        }

        if (IsRoot || ReferenceEquals(node, this) || node.IsDescendantOf(this))
        {
            return node;
        }

        // A node below the node this node links to is found through the link as well.
        var target = ResolveLink();
        if (!ReferenceEquals(target, this) && (ReferenceEquals(node, target) || node.IsDescendantOf(target)))
        {
            return node;
        }

        return null;
    }

    private TreeNode ResolvePath(CodabixNodePath nodePathValue, CodabixFindNodeOptions options, List<CodabixNodeIdentifier> identifiers)
    {
        bool ignoreCase = options.IsSet(CodabixFindNodeOptions.IgnoreCase);
        bool followLinks = options.IsSet(CodabixFindNodeOptions.FollowVirtualLinks) || options == CodabixFindNodeOptions.None;
        TreeNode current = nodePathValue.IsAbsolute ? nodeStore.GetRootNode() : this;
        var elements = nodePathValue.PathElements;
        if (elements.Count == 0)
        {
            return current;
        }

        var resolved = Descend(current, elements, 0, ignoreCase, followLinks, identifiers);
        if (resolved == null && !nodePathValue.IsAbsolute && elements.Count == 1 && options.IsSet(CodabixFindNodeOptions.Recursive))
        {
            // breadth first search for a descendant with that name
            var queue = new Queue<TreeNode>(children);
            while (queue.Count > 0)
            {
                var node = queue.Dequeue();
                if (string.Equals(node.name, elements[0], ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal))
                {
                    return node;
                }

                foreach (var child in node.children)
                {
                    queue.Enqueue(child);
                }
            }
        }

        return resolved;
    }

    private static TreeNode Descend(TreeNode current, IReadOnlyList<string> elements, int index, bool ignoreCase, bool followLinks, List<CodabixNodeIdentifier> identifiers)
    {
        for (int i = index; i < elements.Count && current != null; i++)
        {
            var element = elements[i];
            if (element == ".")
            {
                continue;
            }

            if (element == "..")
            {
                current = current.parent;
                continue;
            }

            var next = current.FindChild(element, ignoreCase);
            if (next == null && followLinks && current.linkTarget != null)
            {
                identifiers?.Add(current.identifier);
                next = current.ResolveLink().FindChild(element, ignoreCase);
            }

            current = next;
        }

        return current;
    }

    #endregion

    #region ICodabixNode

    public event Codabix.EventHandler<ICodabixNode, CodabixNodeValueChangedEventArgs> ValueChanged
    {
        add => AddHandler(valueChangedHandlers, value);
        remove => RemoveHandler(valueChangedHandlers, value);
    }

    public event Codabix.EventHandler<ICodabixNode, CodabixNodePropertyChangedEventArgs> PropertyChanged
    {
        add => AddHandler(propertyChangedHandlers, value);
        remove => RemoveHandler(propertyChangedHandlers, value);
    }

    public event Codabix.EventHandler<ICodabixNode, CodabixNodeChildrenChangedEventArgs> ChildrenChanged
    {
        add => AddHandler(childrenChangedHandlers, value);
        remove => RemoveHandler(childrenChangedHandlers, value);
    }

    public IReadOnlyList<ICodabixNode> Children => childrenSnapshot ??= children.ToArray();

    public IReadOnlyList<ICodabixNode> RealChildren => childrenSnapshot ??= children.ToArray();

    public string Description => description;

    public string DisplayName => displayName;

    public string Format => valueFormat;

    public int? HistoryInterval => ResolveLink().historyInterval;

    public CodabixNodeHistoryOptions HistoryOptions => ResolveLink().historyOptions;

    public double? HistoryResolution => ResolveLink().historyDeadband;

    public double? Hysteresis => deadband;

    bool ICodabixNode.IsDetached => isRemoved;

    public bool IsReadOnly => isReadOnly;

    public string Location => location;

    public long? MaxHistoryValues => ResolveLink().historyMaximumCount;

    public long? MaxHistoryAge => ResolveLink().historyMaximumAge;

    public double? MaxValue => maximumValue;

    public int? MaxValueAge => maxValueAge;

    public double? MinValue => minimumValue;

    public string Name => name;

    public CodabixNodeOperationAccess OperationAccess => operationAccess;

    public ICodabixNode Parent => parent == null || parent.IsRoot ? null : parent;

    public object RealPath => path;

    public CodabixNodeType RealType => nodeType;

    public string Unit => ResolveLink().unit;

    public CodabixNodeValue RealValue => currentValue;

    public CodabixType RealValueType => valueType;

    public double? ScalingFactor => ResolveLink().scalingFactor;

    public double? ScalingOffset => ResolveLink().scalingOffset;

    public string Token => nodeId == null || securityCode == null ? null : nodeId.Value.ToInvariantString() + ":" + Convert.ToBase64String(securityCode);

    public CodabixNodeType Type => nodeType;

    public CodabixNodeValue Value => ResolveLink().currentValue;

    public CodabixType ValueType => ResolveLink().valueType;

    public CodabixType RealPathType => pathType;

    public object Path => ResolveLink().path;

    public CodabixType PathType => ResolveLink().pathType;

    public long Position => sortKey;

    public CodabixNodePropertyAccess ReadPropertyAccess => propertyReadAccess;

    public int? RealHistoryInterval => historyInterval;

    public CodabixNodeHistoryOptions RealHistoryOptions => historyOptions;

    public double? RealHistoryResolution => historyDeadband;

    public long? RealMaxHistoryValues => historyMaximumCount;

    public long? RealMaxHistoryAge => historyMaximumAge;

    public double? RealScalingFactor => scalingFactor;

    public double? RealScalingOffset => scalingOffset;

    public string RealUnit => unit;

    public CodabixNodePropertyAccess WritePropertyAccess => propertyWriteAccess;

    public ICodabixNode VirtualLinkDestination => linkTarget;

    public IReadOnlyList<ICodabixNode> VirtualLinkSources => linkedNodes.Count == 0 ? Array.Empty<ICodabixNode>() : linkedNodes.ToArray();

    public IEnumerable<(ICodabixNodeReader reader, int level)> NodeReaders => readers.ToArray();

    public IEnumerable<(ICodabixNodeWriter writer, int level)> NodeWriters => writers.ToArray();

    public ICodabixNode FindNode(CodabixNodeQueryIdentifier identifier, CodabixFindNodeOptions options = CodabixFindNodeOptions.FollowVirtualLinks)
        => FindNodeInTree(identifier, options);

    #endregion

    #region Events

    private static CodabixNodeLockAccessLevel CurrentAccessLevel()
    {
        var session = NodeStore.GetCurrentLockSession();
        return session != null ? session.GetAccessLevel() : CodabixNodeLockAccessLevel.User;
    }

    private static void AddHandler<TArgs>(List<(Codabix.EventHandler<ICodabixNode, TArgs>, CodabixNodeLockAccessLevel)> handlers, Codabix.EventHandler<ICodabixNode, TArgs> handler)
        where TArgs : EventArgs
    {
        if (handler == null)
        {
            return;
        }

        var level = CurrentAccessLevel();
        lock (handlers)
        {
            handlers.Add((handler, level));
        }
    }

    private static void RemoveHandler<TArgs>(List<(Codabix.EventHandler<ICodabixNode, TArgs>, CodabixNodeLockAccessLevel)> handlers, Codabix.EventHandler<ICodabixNode, TArgs> handler)
        where TArgs : EventArgs
    {
        if (handler == null)
        {
            return;
        }

        lock (handlers)
        {
            int index = handlers.FindLastIndex(h => h.Item1 == handler);
            if (index >= 0)
            {
                handlers.RemoveAt(index);
            }
        }
    }

    private void RaiseEvent<TArgs>(List<(Codabix.EventHandler<ICodabixNode, TArgs>, CodabixNodeLockAccessLevel)> handlers, TArgs args)
        where TArgs : EventArgs
    {
        (Codabix.EventHandler<ICodabixNode, TArgs>, CodabixNodeLockAccessLevel)[] snapshot;
        lock (handlers)
        {
            if (handlers.Count == 0)
            {
                return;
            }

            snapshot = handlers.ToArray();
        }

        nodeStore.InvokeHandlers(snapshot, this, args, typeof(TArgs) == typeof(CodabixNodeValueChangedEventArgs));
    }

    internal void RaiseValueChanged(CodabixNodeValueChangedEventArgs args) => RaiseEvent(valueChangedHandlers, args);

    internal void RaiseChildrenChanged(CodabixNodeChildrenChangedEventArgs args) => RaiseEvent(childrenChangedHandlers, args);

    internal bool HasValueChangedHandlers
    {
        get
        {
            lock (valueChangedHandlers)
            {
                return valueChangedHandlers.Count > 0;
            }
        }
    }

    #endregion

    #region Mutation (called by the node store and the session inside a transaction)

    internal void InvalidateChildren() => childrenSnapshot = null;

    internal void SetRemoved()
    {
        isRemoved = true;
    }

    internal void Undelete()
    {
        isRemoved = false;
    }

    /// <summary>Set when the transaction that removed the node commits: a node removed from the tree has no identifier any more.</summary>
    private bool isRemovalCommitted;

    internal void CommitRemoval() => isRemovalCommitted = isRemoved;

    internal List<TreeNode> ChildList => children;

    internal List<TreeNode> LinkSourceList => linkedNodes;

    internal void SetParent(TreeNode newParent) => parent = newParent;

    internal void SetLinkTarget(TreeNode target) => linkTarget = target;

    internal void SetSortKey(long value) => sortKey = value;

    internal void UpdatePath()
    {
        if (IsRoot)
        {
            nodePath = new CodabixNodePath(true, Array.Empty<string>());
        }
        else
        {
            var names = new List<string>();
            for (var node = this; node != null && !node.IsRoot; node = node.parent)
            {
                names.Add(node.name ?? string.Empty);
            }

            names.Reverse();
            nodePath = new CodabixNodePath(true, names);
        }

        foreach (var child in children)
        {
            child.UpdatePath();
        }
    }

    internal void SetCurrentValue(CodabixNodeValue value) => currentValue = value;

    internal (CodabixNodeValue, CodabixNodeValue, double?) LastValueChange
    {
        get => lastValueChange;
        set => lastValueChange = value;
    }

    internal DateTime LastHistoryTimestamp
    {
        get => lastHistoryTimestamp;
        set => lastHistoryTimestamp = value;
    }

    internal bool IsValuePersistent
    {
        get => isValuePersistent;
        set => isValuePersistent = value;
    }

    internal void BeginDeviceWrite() => pendingDeviceWrites++;

    internal void EndDeviceWrite()
    {
        if (pendingDeviceWrites > 0)
        {
            pendingDeviceWrites--;
        }
    }

    internal void SetSecurityCode(byte[] code) => securityCode = code;

    internal void AddAssignedProperties(CodabixNodePropertyAccess properties) => assignedProperties |= properties;

    /// <summary>Gets the value of a node property (for change notifications and undo).</summary>
    internal object GetProperty(CodabixNodeProperty property)
    {
        switch (property)
        {
            case CodabixNodeProperty.Name: return name;
            case CodabixNodeProperty.DisplayName: return displayName;
            case CodabixNodeProperty.Description: return description;
            case CodabixNodeProperty.Location: return location;
            case CodabixNodeProperty.Path: return path;
            case CodabixNodeProperty.PathType: return pathType;
            case CodabixNodeProperty.MinValue: return minimumValue;
            case CodabixNodeProperty.MaxValue: return maximumValue;
            case CodabixNodeProperty.Hysteresis: return deadband;
            case CodabixNodeProperty.ScalingFactor: return scalingFactor;
            case CodabixNodeProperty.ScalingOffset: return scalingOffset;
            case CodabixNodeProperty.Unit: return unit;
            case CodabixNodeProperty.Format: return valueFormat;
            case CodabixNodeProperty.Type: return nodeType;
            case CodabixNodeProperty.RealType: return nodeType;
            case CodabixNodeProperty.ValueType: return valueType;
            case CodabixNodeProperty.RealValueType: return valueType;
            case CodabixNodeProperty.Token: return Token;
            case CodabixNodeProperty.MaxValueAge: return maxValueAge;
            case CodabixNodeProperty.HistoryInterval: return historyInterval;
            case CodabixNodeProperty.HistoryOptions: return historyOptions;
            case CodabixNodeProperty.HistoryResolution: return historyDeadband;
            case CodabixNodeProperty.MaxHistoryValues: return historyMaximumCount;
            case CodabixNodeProperty.MaxHistoryAge: return historyMaximumAge;
            case CodabixNodeProperty.IsReadOnly: return isReadOnly;
            case CodabixNodeProperty.OperationAccess: return operationAccess;
            case CodabixNodeProperty.ReadPropertyAccess: return propertyReadAccess;
            case CodabixNodeProperty.WritePropertyAccess: return propertyWriteAccess;
            case CodabixNodeProperty.Parent: return parent;
            case CodabixNodeProperty.Position: return sortKey;
            case CodabixNodeProperty.VirtualLinkDestination: return linkTarget;
            case CodabixNodeProperty.IsDetached: return isRemoved;
            case CodabixNodeProperty.Identifier: return identifier;
            default: return null;
        }
    }

    /// <summary>Sets the value of a stored node property (for updates and undo).</summary>
    internal void SetProperty(CodabixNodeProperty property, object value)
    {
        switch (property)
        {
            case CodabixNodeProperty.Name: name = (string)value; break;
            case CodabixNodeProperty.DisplayName: displayName = (string)value; break;
            case CodabixNodeProperty.Description: description = (string)value; break;
            case CodabixNodeProperty.Location: location = (string)value; break;
            case CodabixNodeProperty.Path: path = value; break;
            case CodabixNodeProperty.PathType: pathType = (CodabixType)value; break;
            case CodabixNodeProperty.MinValue: minimumValue = (double?)value; break;
            case CodabixNodeProperty.MaxValue: maximumValue = (double?)value; break;
            case CodabixNodeProperty.Hysteresis: deadband = (double?)value; break;
            case CodabixNodeProperty.ScalingFactor: scalingFactor = (double?)value; break;
            case CodabixNodeProperty.ScalingOffset: scalingOffset = (double?)value; break;
            case CodabixNodeProperty.Unit: unit = (string)value; break;
            case CodabixNodeProperty.Format: valueFormat = (string)value; break;
            case CodabixNodeProperty.Type:
            case CodabixNodeProperty.RealType: nodeType = (CodabixNodeType)value; break;
            case CodabixNodeProperty.ValueType:
            case CodabixNodeProperty.RealValueType: valueType = (CodabixType)value; break;
            case CodabixNodeProperty.MaxValueAge: maxValueAge = (int?)value; break;
            case CodabixNodeProperty.HistoryInterval: historyInterval = (int?)value; break;
            case CodabixNodeProperty.HistoryOptions: historyOptions = (CodabixNodeHistoryOptions)value; break;
            case CodabixNodeProperty.HistoryResolution: historyDeadband = (double?)value; break;
            case CodabixNodeProperty.MaxHistoryValues: historyMaximumCount = (long?)value; break;
            case CodabixNodeProperty.MaxHistoryAge: historyMaximumAge = (long?)value; break;
            case CodabixNodeProperty.IsReadOnly: isReadOnly = (bool)value; break;
            case CodabixNodeProperty.OperationAccess: operationAccess = (CodabixNodeOperationAccess)value; break;
            case CodabixNodeProperty.ReadPropertyAccess: propertyReadAccess = (CodabixNodePropertyAccess)value; break;
            case CodabixNodeProperty.WritePropertyAccess: propertyWriteAccess = (CodabixNodePropertyAccess)value; break;
            case CodabixNodeProperty.Position: sortKey = (long)value; break;
            default: throw new ArgumentException("The property " + property + " cannot be set this way.", nameof(property));
        }
    }

    /// <summary>The properties of a <see cref="CodabixNodeStructure"/> that are stored on the node (without parent and guid).</summary>
    internal static IEnumerable<(CodabixNodeProperty Property, object Value)> GetAssignedStructureProperties(CodabixNodeStructure structure)
    {
        if (structure.NameIsSet) yield return (CodabixNodeProperty.Name, structure.Name);
        if (structure.DisplayNameIsSet) yield return (CodabixNodeProperty.DisplayName, structure.DisplayName);
        if (structure.DescriptionIsSet) yield return (CodabixNodeProperty.Description, structure.Description);
        if (structure.LocationIsSet) yield return (CodabixNodeProperty.Location, structure.Location);
        if (structure.TypeIsSet) yield return (CodabixNodeProperty.Type, structure.Type);
        if (structure.ValueTypeIsSet) yield return (CodabixNodeProperty.ValueType, structure.ValueType);
        if (structure.PathTypeIsSet) yield return (CodabixNodeProperty.PathType, structure.PathType);
        if (structure.PathIsSet) yield return (CodabixNodeProperty.Path, structure.Path);
        if (structure.MinValueIsSet) yield return (CodabixNodeProperty.MinValue, structure.MinValue);
        if (structure.MaxValueIsSet) yield return (CodabixNodeProperty.MaxValue, structure.MaxValue);
        if (structure.HysteresisIsSet) yield return (CodabixNodeProperty.Hysteresis, structure.Hysteresis);
        if (structure.ScalingFactorIsSet) yield return (CodabixNodeProperty.ScalingFactor, structure.ScalingFactor);
        if (structure.ScalingOffsetIsSet) yield return (CodabixNodeProperty.ScalingOffset, structure.ScalingOffset);
        if (structure.UnitIsSet) yield return (CodabixNodeProperty.Unit, structure.Unit);
        if (structure.FormatIsSet) yield return (CodabixNodeProperty.Format, structure.Format);
        if (structure.MaxValueAgeIsSet) yield return (CodabixNodeProperty.MaxValueAge, structure.MaxValueAge);
        if (structure.HistoryIntervalIsSet) yield return (CodabixNodeProperty.HistoryInterval, structure.HistoryInterval);
        if (structure.HistoryOptionsIsSet) yield return (CodabixNodeProperty.HistoryOptions, structure.HistoryOptions);
        if (structure.HistoryResolutionIsSet) yield return (CodabixNodeProperty.HistoryResolution, structure.HistoryResolution);
        if (structure.MaxHistoryValuesIsSet) yield return (CodabixNodeProperty.MaxHistoryValues, structure.MaxHistoryValues);
        if (structure.MaxHistoryAgeIsSet) yield return (CodabixNodeProperty.MaxHistoryAge, structure.MaxHistoryAge);
        if (structure.IsReadOnlyIsSet) yield return (CodabixNodeProperty.IsReadOnly, structure.IsReadOnly);
        if (structure.OperationAccessIsSet) yield return (CodabixNodeProperty.OperationAccess, structure.OperationAccess);
        if (structure.ReadPropertyAccessIsSet) yield return (CodabixNodeProperty.ReadPropertyAccess, structure.ReadPropertyAccess);
        if (structure.WritePropertyAccessIsSet) yield return (CodabixNodeProperty.WritePropertyAccess, structure.WritePropertyAccess);
    }

    internal static CodabixNodePropertyAccess ToPropertyAccess(CodabixNodeProperty property)
    {
        switch (property)
        {
            case CodabixNodeProperty.Name: return CodabixNodePropertyAccess.Name;
            case CodabixNodeProperty.DisplayName: return CodabixNodePropertyAccess.DisplayName;
            case CodabixNodeProperty.Description: return CodabixNodePropertyAccess.Description;
            case CodabixNodeProperty.Location: return CodabixNodePropertyAccess.Location;
            case CodabixNodeProperty.Path: return CodabixNodePropertyAccess.Path;
            case CodabixNodeProperty.PathType: return CodabixNodePropertyAccess.PathType;
            case CodabixNodeProperty.MinValue: return CodabixNodePropertyAccess.MinValue;
            case CodabixNodeProperty.MaxValue: return CodabixNodePropertyAccess.MaxValue;
            case CodabixNodeProperty.Hysteresis: return CodabixNodePropertyAccess.Hysteresis;
            case CodabixNodeProperty.ScalingFactor: return CodabixNodePropertyAccess.ScalingFactor;
            case CodabixNodeProperty.ScalingOffset: return CodabixNodePropertyAccess.ScalingOffset;
            case CodabixNodeProperty.Unit: return CodabixNodePropertyAccess.Unit;
            case CodabixNodeProperty.Format: return CodabixNodePropertyAccess.Format;
            case CodabixNodeProperty.Type: return CodabixNodePropertyAccess.Type;
            case CodabixNodeProperty.ValueType: return CodabixNodePropertyAccess.ValueType;
            case CodabixNodeProperty.MaxValueAge: return CodabixNodePropertyAccess.MaxValueAge;
            case CodabixNodeProperty.HistoryInterval: return CodabixNodePropertyAccess.HistoryInterval;
            case CodabixNodeProperty.HistoryOptions: return CodabixNodePropertyAccess.HistoryOptions;
            case CodabixNodeProperty.HistoryResolution: return CodabixNodePropertyAccess.HistoryResolution;
            case CodabixNodeProperty.MaxHistoryValues: return CodabixNodePropertyAccess.MaxHistoryValues;
            case CodabixNodeProperty.MaxHistoryAge: return CodabixNodePropertyAccess.MaxHistoryAge;
            case CodabixNodeProperty.IsReadOnly: return CodabixNodePropertyAccess.IsReadOnly;
            case CodabixNodeProperty.OperationAccess: return CodabixNodePropertyAccess.OperationAccess;
            case CodabixNodeProperty.ReadPropertyAccess: return CodabixNodePropertyAccess.ReadPropertyAccess;
            case CodabixNodeProperty.WritePropertyAccess: return CodabixNodePropertyAccess.WritePropertyAccess;
            case CodabixNodeProperty.Parent: return CodabixNodePropertyAccess.Parent;
            case CodabixNodeProperty.Position: return CodabixNodePropertyAccess.Position;
            case CodabixNodeProperty.VirtualLinkDestination: return CodabixNodePropertyAccess.VirtualLinkDestination;
            case CodabixNodeProperty.Token: return CodabixNodePropertyAccess.Token;
            default: return CodabixNodePropertyAccess.None;
        }
    }

    #endregion
}
