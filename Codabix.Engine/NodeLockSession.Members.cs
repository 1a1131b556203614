using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Codabix;
using Codabix.Common;
using Codabix.Threading;
using Lorvirix;

/// <summary>
/// The node lock session: the structure operations (create, update, delete, link, move nodes), the transactions,
/// scheduled actions, subscriptions and the helpers of the value reads and node commands.
/// </summary>
internal sealed partial class NodeLockSession
{
    private volatile bool isSuspended;

    #region State

    internal bool IsDisposed => disposed;

    /// <summary>Gets or sets whether the session has given up the lock for a while (waiting for node readers or writers).</summary>
    internal bool IsSuspended
    {
        get => isSuspended;
        set => isSuspended = value;
    }

    internal NodeStore GetStore() => store;

    public TreeNode GetRootNode() => store.GetRootNode();

    internal NodeLockTransaction Transaction => transaction;

    public ICodabixNode RootNode => store.GetRootNode();

    public ICodabixNodeLockTransaction CurrentTransaction => transaction;

    internal void OnLockAcquired()
    {
    }

    ICodabixNodeLockAccessLevelContext ICodabixNodeLock.EnterAccessLevel(CodabixNodeLockAccessLevel accessLevel)
    {
        // a plugin enters an access level where its lock, awaited, may go on on another thread than the one that acquired it
        store.JoinFlow(this);
        return EnterAccessLevel(accessLevel);
    }

    /// <summary>Throws if the session is disposed.</summary>
    internal void ThrowIfDisposed()
    {
        if (disposed)
        {
            throw new ObjectDisposedException(nameof(NodeLockSession), "The node lock has been released.");
        }

        store.JoinFlow(this);
    }

    /// <summary>Throws if the session does not hold the lock right now.</summary>
    internal void ThrowIfSuspended()
    {
        if (isSuspended)
        {
            throw new InvalidOperationException("The node lock is not held while waiting for node readers or writers.");
        }
    }

    /// <summary>Gets the current access level.</summary>
    internal CodabixNodeLockAccessLevel GetAccessLevel() => accessLevelStack.Count > 0 ? accessLevelStack.Peek() : CodabixNodeLockAccessLevel.User;

    /// <summary>Throws if values cannot be written now (while a transaction is rolled back).</summary>
    internal void ThrowIfRollingBack()
    {
        if (NodeStore.IsRollingBack())
        {
            throw new InvalidOperationException("Node values cannot be written while a transaction is rolled back.");
        }
    }

    /// <summary>Starts a new transaction of the session.</summary>
    internal NodeLockTransaction StartTransaction()
    {
        var created = new NodeLockTransaction(this, null);
        transaction = created;
        return created;
    }

    /// <summary>Called by a transaction once it is completed (committed, rolled back or disposed).</summary>
    internal void OnTransactionCompleted(NodeLockTransaction completed)
    {
        if (ReferenceEquals(transaction, completed))
        {
            transaction = null;
        }
    }

    /// <summary>Runs an action in the current transaction, or in a transaction of its own that is committed afterwards.</summary>
    internal void RunInTransaction(Action action)
    {
        ThrowIfDisposed();
        if (transaction != null)
        {
            action();
            return;
        }

        var own = StartTransaction();
        try
        {
            action();
            own.Commit();
        }
        catch
        {
            if (!own.IsCompleted)
            {
                own.Rollback();
            }

            throw;
        }
        finally
        {
            own.Dispose();
        }

        if (!NodeStore.IsInEventHandler())
        {
            RunPendingActions();
        }
    }

    internal T RunInTransaction<T>(Func<T> func)
    {
        T result = default;
        RunInTransaction(() => { result = func(); });
        return result;
    }

    private void Dispose(bool disposing)
    {
        if (disposed)
        {
            return;
        }

        try
        {
            if (disposing && !isSuspended)
            {
                var open = transaction;
                if (open != null && !open.IsCompleted)
                {
                    // a transaction that was not committed is undone (unless a continuation of the session's flow, on another
                    // thread, completed it meanwhile)
                    try
                    {
                        open.Rollback();
                    }
                    catch (InvalidOperationException) when (open.IsCompleted)
                    {
                    }

                    open.Dispose();
                }

                RunScheduledActions();
                RunPendingActions();
            }
        }
        finally
        {
            disposed = true;
            store.ReleaseLock(this);
        }
    }

    #endregion

    #region Scheduled actions

    public void ScheduleAction(Action action, bool outsideTransaction = false) => Execute(action, GetAccessLevel(), outsideTransaction);

    public void Execute(Action action) => Execute(action, GetAccessLevel(), false);

    public void Execute(Action action, CodabixNodeLockAccessLevel accessLevel, bool strict)
    {
        Guard.DenyNull(action, nameof(action), false);
        ThrowIfDisposed();
        if (NodeStore.IsInEventHandler() || (strict && transaction != null))
        {
            EnqueueScheduledAction(action, accessLevel, strict);
            return;
        }

        using (EnterAccessLevel(accessLevel))
        {
            action();
        }
    }

    internal void EnqueueScheduledAction(Action action, CodabixNodeLockAccessLevel accessLevel, bool outsideTransaction)
    {
        if (outsideTransaction)
        {
            (pendingActions ??= new List<(Action, CodabixNodeLockAccessLevel)>()).Add((action, accessLevel));
        }
        else
        {
            (scheduledActions ??= new List<(Action, CodabixNodeLockAccessLevel)>()).Add((action, accessLevel));
        }
    }

    /// <summary>Runs the actions that were scheduled while event handlers ran.</summary>
    internal void RunScheduledActions()
    {
        while (scheduledActions != null && scheduledActions.Count > 0 && !disposed)
        {
            var (action, level) = scheduledActions[0];
            scheduledActions.RemoveAt(0);
            RunAction(action, level);
        }

        if (transaction == null)
        {
            RunPendingActions();
        }
    }

    /// <summary>Runs the actions that were scheduled to run outside a transaction.</summary>
    internal void RunPendingActions()
    {
        while (pendingActions != null && pendingActions.Count > 0 && transaction == null && !disposed)
        {
            var (action, level) = pendingActions[0];
            pendingActions.RemoveAt(0);
            RunAction(action, level);
        }
    }

    private void RunAction(Action action, CodabixNodeLockAccessLevel level)
    {
        try
        {
            using (EnterAccessLevel(level))
            {
                action();
            }
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            CodabixRuntimeLog.LogError("A scheduled node action failed: " + ex);
        }
    }

    #endregion

    #region Resolving nodes

    public TreeNode Resolve(CodabixNodeQueryIdentifier identifier, bool strict)
    {
        ThrowIfDisposed();
        if (identifier is null)
        {
            if (strict)
            {
                throw new ArgumentNullException(nameof(identifier));
            }

            return null;
        }

        return store.QueryNode(identifier, strict);
    }

    /// <summary>Gets the node the structure describes (its parent and name), creating it if it does not exist, else updating it.</summary>
    public ICodabixNode Resolve(CodabixNodeStructure structure, bool strict)
    {
        Guard.DenyNull(structure, nameof(structure), false);
        ThrowIfDisposed();
        TreeNode existing = null;
        if (structure.GuidIsSet && structure.Guid is Guid guid)
        {
            existing = store.FindByGuid(guid);
        }

        if (existing == null && structure.NameIsSet && structure.Name != null)
        {
            var parent = GetParentOf(structure);
            existing = parent.FindChild(structure.Name, false);
        }

        if (existing != null)
        {
            if (strict)
            {
                throw new ArgumentException("The node " + existing + " already exists.");
            }

            UpdateNode(existing.Identifier, structure);
            return existing;
        }

        return CreateNode(structure);
    }

    public void Assign(CodabixNodeQueryIdentifier identifier, CodabixNodeStructure structure, bool strict)
    {
        var node = Resolve(identifier, strict);
        if (node == null)
        {
            return;
        }

        UpdateNode(node.Identifier, structure);
    }

    private TreeNode GetParentOf(CodabixNodeStructure structure)
    {
        if (structure.ParentIdentifierIsSet && structure.ParentIdentifier is not null)
        {
            return Resolve(structure.ParentIdentifier, true);
        }

        return store.GetRootNode();
    }

    #endregion

    #region Creating, updating and deleting nodes

    public ICodabixNode CreateNode(CodabixNodeStructure structure)
    {
        Guard.DenyNull(structure, nameof(structure), false);
        ThrowIfDisposed();
        return RunInTransaction(() => CreateNodeCore(structure, null, null));
    }

    internal TreeNode CreateNodeCore(CodabixNodeStructure structure, long? fixedId, TreeNode fixedParent)
    {
        var parent = fixedParent ?? GetParentOf(structure);
        if (parent.IsDetached())
        {
            throw new ArgumentException("The parent node has been removed.");
        }

        var name = structure.Name;
        ValidateName(name);
        if (parent.FindChild(name, false) != null)
        {
            throw new ArgumentException("The node " + parent + " already has a child node named '" + name + "'.");
        }

        var guid = structure.GuidIsSet && structure.Guid is Guid g && g != Guid.Empty ? g : Guid.NewGuid();
        if (store.FindByGuid(guid) != null)
        {
            throw new ArgumentException("A node with the global identifier " + guid + " exists already.");
        }

        var id = fixedId ?? store.AllocateNodeId();
        var node = new TreeNode(store, id, guid);
        node.SetProperty(CodabixNodeProperty.Type, structure.TypeIsSet ? structure.Type : (structure.ValueTypeIsSet && structure.ValueType != null ? CodabixNodeType.Value : CodabixNodeType.Folder));
        node.SetProperty(CodabixNodeProperty.OperationAccess, CodabixNodeOperationAccess.Full);
        node.SetProperty(CodabixNodeProperty.ReadPropertyAccess, CodabixNodePropertyAccess.Full);
        node.SetProperty(CodabixNodeProperty.WritePropertyAccess, CodabixNodePropertyAccess.Full);
        node.SetProperty(CodabixNodeProperty.HistoryOptions, CodabixNodeHistoryOptions.Inactive);

        var assigned = CodabixNodePropertyAccess.None;
        foreach (var (property, value) in TreeNode.GetAssignedStructureProperties(structure))
        {
            node.SetProperty(property, property == CodabixNodeProperty.ValueType || property == CodabixNodeProperty.PathType ? store.EnsureTypeRegistered((CodabixType)value) : value);
            assigned |= TreeNode.ToPropertyAccess(property);
        }

        if (node.GetNodeType() == CodabixNodeType.Value && node.GetDeclaredValueType() == null)
        {
            node.SetProperty(CodabixNodeProperty.ValueType, CodabixTypes.String);
        }

        node.AddAssignedProperties(assigned);
        node.SetSecurityCode(structure.TokenIsSet && structure.Token is { Length: > 0 } token ? token : NodeStore.CreateSecurityCode());
        node.IsValuePersistent = true;

        var siblings = parent.ChildList;
        node.SetSortKey(siblings.Count == 0 ? 1 : siblings.Max(static s => s.Position) + 1);
        Attach(node, parent, siblings.Count);
        store.RegisterNode(node);

        var tx = transaction;
        tx.AddCommand(store.CreateInsertNodeCommand(node));
        tx.ExtendRange(id);
        tx.MarkChanged(node);
        tx.AddUndo(() =>
        {
            Detach(node);
            store.UnregisterNode(node);
            node.SetRemoved();
        });

        var change = new CodabixNodeChange(node, CodabixNodeChangeType.Created);
        tx.GetChanges().Add(change);
        store.RaiseNodeChanged(change);
        RaiseChildrenChanged(parent, new ICodabixNode[] { node }, Array.Empty<ICodabixNode>(), Array.Empty<ICodabixNode>(), 0);
        store.GetChangeTracker()?.OnNodeChanged(node);
        return node;
    }

    private static void ValidateName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("A node needs a name.");
        }

        if (name.IndexOf(CodabixNodePath.NodePathSeparator) >= 0)
        {
            throw new ArgumentException("The node name '" + name + "' must not contain '" + CodabixNodePath.NodePathSeparator + "'.");
        }

        if (name.Length > NodeService.NodeNameLengthLimit)
        {
            throw new ArgumentException("The node name '" + name + "' is too long.");
        }
    }

    private static void Attach(TreeNode node, TreeNode parent, int index)
    {
        node.SetParent(parent);
        parent.ChildList.Insert(Math.Min(index, parent.ChildList.Count), node);
        parent.InvalidateChildren();
        node.UpdatePath();
    }

    private static int Detach(TreeNode node)
    {
        var parent = node.GetParent();
        if (parent == null)
        {
            return -1;
        }

        int index = parent.ChildList.IndexOf(node);
        if (index >= 0)
        {
            parent.ChildList.RemoveAt(index);
            parent.InvalidateChildren();
        }

        return index;
    }

    private void RaiseChildrenChanged(TreeNode parent, IReadOnlyList<ICodabixNode> added, IReadOnlyList<ICodabixNode> removed, IReadOnlyList<ICodabixNode> moved, int moveDirection)
    {
        parent.RaiseChildrenChanged(new CodabixNodeChildrenChangedEventArgs(this, added, removed, moved, moveDirection));
        if (moved.Count > 0 && !parent.IsRoot)
        {
            var change = new CodabixNodeChildrenChange(parent, moved, moveDirection);
            transaction?.GetChanges().Add(change);
            store.RaiseNodeChanged(change);
        }
    }

    public void UpdateNode(CodabixNodeQueryIdentifier id, CodabixNodeStructure structure)
    {
        Guard.DenyNull(structure, nameof(structure), false);
        ThrowIfDisposed();
        var node = Resolve(id, true);
        RunInTransaction(() => UpdateNodeCore(node, structure));
    }

    internal void UpdateNodeCore(TreeNode node, CodabixNodeStructure structure)
    {
        if (node.IsRoot)
        {
            throw new ArgumentException("The root of the node tree cannot be changed.");
        }

        var tx = transaction;
        bool changed = false;

        if (structure.ParentIdentifierIsSet)
        {
            var newParent = structure.ParentIdentifier is null ? store.GetRootNode() : Resolve(structure.ParentIdentifier, true);
            if (!ReferenceEquals(newParent, node.GetParent()))
            {
                MoveToParent(node, newParent, structure.NameIsSet ? structure.Name : node.GetName());
                changed = true;
            }
        }

        foreach (var (property, rawValue) in TreeNode.GetAssignedStructureProperties(structure))
        {
            var value = property == CodabixNodeProperty.ValueType || property == CodabixNodeProperty.PathType ? store.EnsureTypeRegistered((CodabixType)rawValue) : rawValue;
            var oldValue = node.GetProperty(property);
            if (Equals(oldValue, value))
            {
                continue;
            }

            if (property == CodabixNodeProperty.Name)
            {
                var name = (string)value;
                ValidateName(name);
                var sibling = node.GetParent()?.FindChild(name, false);
                if (sibling != null && !ReferenceEquals(sibling, node))
                {
                    throw new ArgumentException("The node " + node.GetParent() + " already has a child node named '" + name + "'.");
                }
            }

            node.SetProperty(property, value);
            tx.AddUndo(() =>
            {
                node.SetProperty(property, oldValue);
                if (property == CodabixNodeProperty.Name)
                {
                    node.UpdatePath();
                }
            });
            node.AddAssignedProperties(TreeNode.ToPropertyAccess(property));
            if (property == CodabixNodeProperty.Name)
            {
                node.UpdatePath();
            }

            RaisePropertyChanged(node, property, oldValue, value);
            changed = true;
        }

        if (structure.TokenIsSet && structure.Token is { Length: > 0 } token)
        {
            var oldCode = node.GetSecurityCodeBytes();
            node.SetSecurityCode(token);
            tx.AddUndo(() => node.SetSecurityCode(oldCode));
            changed = true;
        }

        if (changed)
        {
            tx.AddCommand(store.CreateUpdateNodeCommand(node));
            tx.MarkChanged(node);
            store.GetChangeTracker()?.OnNodeChanged(node);
        }
    }

    private void RaisePropertyChanged(TreeNode node, CodabixNodeProperty property, object oldValue, object newValue)
    {
        node.RaisePropertyChanged(new CodabixNodePropertyChangedEventArgs(this, property, oldValue, newValue));
        var change = new CodabixNodePropertyChange(node, property, oldValue, newValue);
        transaction?.GetChanges().Add(change);
        store.RaiseNodeChanged(change);
    }

    private void MoveToParent(TreeNode node, TreeNode newParent, string name)
    {
        if (ReferenceEquals(newParent, node) || newParent.IsDescendantOf(node))
        {
            throw new ArgumentException("A node cannot be moved below itself.");
        }

        var sibling = newParent.FindChild(name, false);
        if (sibling != null && !ReferenceEquals(sibling, node))
        {
            throw new ArgumentException("The node " + newParent + " already has a child node named '" + name + "'.");
        }

        var oldParent = node.GetParent();
        var oldPosition = node.Position;
        int oldIndex = Detach(node);
        node.SetSortKey(newParent.ChildList.Count == 0 ? 1 : newParent.ChildList.Max(static s => s.Position) + 1);
        Attach(node, newParent, newParent.ChildList.Count);
        transaction.AddUndo(() =>
        {
            Detach(node);
            node.SetSortKey(oldPosition);
            Attach(node, oldParent, oldIndex);
        });

        RaiseChildrenChanged(oldParent, Array.Empty<ICodabixNode>(), new ICodabixNode[] { node }, Array.Empty<ICodabixNode>(), 0);
        RaiseChildrenChanged(newParent, new ICodabixNode[] { node }, Array.Empty<ICodabixNode>(), Array.Empty<ICodabixNode>(), 0);
        RaisePropertyChanged(node, CodabixNodeProperty.Parent, oldParent, newParent);
    }

    public CodabixDeleteNodeResult DeleteNode(CodabixNodeQueryIdentifier id)
    {
        ThrowIfDisposed();
        var node = Resolve(id, false);
        if (node == null || node.IsRoot)
        {
            return CodabixDeleteNodeResult.NodeNotFound;
        }

        RunInTransaction(() => DeleteNodeCore(node));
        return CodabixDeleteNodeResult.OK;
    }

    internal void DeleteNodeCore(TreeNode node)
    {
        foreach (var child in node.ChildList.ToArray())
        {
            DeleteNodeCore(child);
        }

        var tx = transaction;

        // subscriptions end with the node
        foreach (var subscription in node.GetSubscriptions().ToArray())
        {
            var pairs = subscription.NodeList.Where(p => ReferenceEquals(p.Item1, node)).ToArray();
            ChangeSubscription(subscription, pairs, false);
        }

        // virtual links to the node are removed
        foreach (var source in node.LinkSourceList.ToArray())
        {
            SetLink(source, null);
        }

        if (node.GetLinkTarget() != null)
        {
            SetLink(node, null);
        }

        var parent = node.GetParent();
        int index = Detach(node);
        store.UnregisterNode(node);
        node.SetRemoved();
        tx.AddUndo(() =>
        {
            node.Undelete();
            Attach(node, parent, index);
            store.RegisterNode(node);
        });
        tx.AddCommand(store.CreateDeleteNodeCommand(node.GetLocalId()!.Value));
        tx.MarkChanged(node);
        store.GetChangeTracker()?.OnNodeChanged(node);

        var change = new CodabixNodeChange(node, CodabixNodeChangeType.Deleted);
        tx.GetChanges().Add(change);
        store.RaiseNodeChanged(change);
        RaiseChildrenChanged(parent, Array.Empty<ICodabixNode>(), new ICodabixNode[] { node }, Array.Empty<ICodabixNode>(), 0);
    }

    /// <summary>Deletes a user type (no node may use it anymore).</summary>
    private void DeleteTypeCore(CodabixType type)
    {
        Guard.DenyNull(type, nameof(type), false);
        if (type.Identifier is not long id || id < CodabixType.UserDefinedTypeIDOffset)
        {
            throw new ArgumentException("Only user types can be deleted.");
        }

        var user = store.GetNodes().FirstOrDefault(n => n.GetDeclaredValueType() == type || n.GetPathType() == type);
        if (user != null)
        {
            throw new InvalidOperationException("The type " + type.Name + " is still used by the node " + user + ".");
        }

        store.RemoveType(type);
        transaction.AddUndo(() => store.RestoreType(type));
        transaction.AddCommand(cmd =>
        {
            foreach (var (table, column) in new[] { ("tType", "uDefaultValue"), ("tTypeMember", "uType"), ("tType", "uIndex") })
            {
                cmd.Parameters.Clear();
                cmd.SetCommandTextExt(column == "uDefaultValue"
                    ? "UPDATE " + Database.QuoteIdentifier(table) + " SET " + Database.QuoteIdentifier(column) + " = NULL WHERE " + Database.QuoteIdentifier("uIndex") + " = @id"
                    : "DELETE FROM " + Database.QuoteIdentifier(table) + " WHERE " + Database.QuoteIdentifier(column) + " = @id");
                cmd.AddParameterExt("@id", id);
                cmd.ExecuteNonQuery();
            }

            cmd.Parameters.Clear();
        });
    }

    #endregion

    #region Links and moves

    /// <summary>Links the source node to the target node (a virtual link), or removes the link (target null).</summary>
    internal void LinkNodeCore(CodabixNodeQueryIdentifier source, CodabixNodeQueryIdentifier target, bool link)
    {
        ThrowIfDisposed();
        var sourceNode = Resolve(source, true);
        var targetNode = target is null ? null : Resolve(target, true);
        RunInTransaction(() =>
        {
            if (link && targetNode != null)
            {
                for (var t = targetNode; t != null; t = t.GetLinkTarget())
                {
                    if (ReferenceEquals(t, sourceNode))
                    {
                        throw new ArgumentException("A virtual link must not form a cycle.");
                    }
                }
            }

            if (!ReferenceEquals(sourceNode.GetLinkTarget(), link ? targetNode : null))
            {
                SetLink(sourceNode, link ? targetNode : null);
            }
        });
    }

    private void SetLink(TreeNode node, TreeNode target)
    {
        var old = node.GetLinkTarget();
        old?.LinkSourceList.Remove(node);
        node.SetLinkTarget(target);
        target?.LinkSourceList.Add(node);
        transaction.AddUndo(() =>
        {
            target?.LinkSourceList.Remove(node);
            node.SetLinkTarget(old);
            old?.LinkSourceList.Add(node);
        });
        if (!node.IsDetached())
        {
            transaction.AddCommand(store.CreateUpdateNodeCommand(node));
        }

        transaction.MarkChanged(node);
        RaisePropertyChanged(node, CodabixNodeProperty.VirtualLinkDestination, old, target);
    }

    /// <summary>Moves sibling nodes by <paramref name="direction"/> places, or before the node <paramref name="target"/> (to the end for null).</summary>
    internal void MoveNodesCore(IEnumerable<ICodabixNode> nodes, int? direction, TreeNode target)
    {
        Guard.DenyNull(nodes, nameof(nodes), false);
        ThrowIfDisposed();
        var moving = nodes.Select(NodeResolver.GetTreeNode).Where(static n => n != null).ToList();
        if (moving.Count == 0)
        {
            return;
        }

        RunInTransaction(() =>
        {
            var parent = target?.GetParent() ?? moving[0].GetParent();
            foreach (var node in moving)
            {
                if (!ReferenceEquals(node.GetParent(), parent))
                {
                    MoveToParent(node, parent, node.GetName());
                }
            }

            var order = parent.ChildList.ToList();
            var oldOrder = order.ToArray();
            if (direction.HasValue)
            {
                var indices = moving.Select(n => order.IndexOf(n)).OrderBy(i => direction.Value > 0 ? -i : i).ToList();
                foreach (var index in indices)
                {
                    var node = order[index];
                    int newIndex = Math.Max(0, Math.Min(order.Count - 1, index + direction.Value));
                    order.RemoveAt(index);
                    order.Insert(newIndex, node);
                }
            }
            else
            {
                foreach (var node in moving)
                {
                    order.Remove(node);
                }

                int insertAt = target == null ? order.Count : Math.Max(0, order.IndexOf(target));
                order.InsertRange(insertAt, moving);
            }

            ApplyOrder(parent, order, oldOrder);
            RaiseChildrenChanged(parent, Array.Empty<ICodabixNode>(), Array.Empty<ICodabixNode>(), moving.ToArray(), direction ?? 0);
        });
    }

    private void ApplyOrder(TreeNode parent, List<TreeNode> order, TreeNode[] oldOrder)
    {
        var oldPositions = oldOrder.Select(static n => (n, n.Position)).ToArray();
        parent.ChildList.Clear();
        parent.ChildList.AddRange(order);
        parent.InvalidateChildren();
        transaction.AddUndo(() =>
        {
            parent.ChildList.Clear();
            parent.ChildList.AddRange(oldOrder);
            parent.InvalidateChildren();
            foreach (var (n, position) in oldPositions)
            {
                n.SetSortKey(position);
            }
        });

        for (int i = 0; i < order.Count; i++)
        {
            var node = order[i];
            long position = i + 1;
            if (node.Position != position)
            {
                var old = node.Position;
                node.SetSortKey(position);
                transaction.AddCommand(store.CreateUpdateNodeCommand(node));
                transaction.MarkChanged(node);
                RaisePropertyChanged(node, CodabixNodeProperty.Position, old, position);
            }
        }
    }

    #endregion

    #region Access checks, reads and subscriptions

    /// <summary>Throws if the operation access of a node does not allow the operation.</summary>
    internal void DemandAccess(CodabixNodeOperationAccess access, CodabixNodeOperationAccess required, TreeNode node)
    {
        if ((access & required) == 0 && GetAccessLevel() != CodabixNodeLockAccessLevel.System)
        {
            throw new UnauthorizedAccessException("The operation " + required + " is not allowed on the node " + node + ".");
        }
    }

    /// <summary>
    /// Sorts the nodes to read into groups of their innermost node reader (the nodes to be read by a device) and the
    /// nodes whose current value is returned as it is.
    /// </summary>
    internal (Dictionary<(ICodabixNodeReader, int), List<(TreeNode, List<int>)>>, List<(int, TreeNode)>) GroupByReader(TreeNode[] nodes, Func<TreeNode, bool> needsRead, bool mergeDuplicates)
    {
        var groups = new Dictionary<(ICodabixNodeReader, int), List<(TreeNode, List<int>)>>();
        var cached = new List<(int, TreeNode)>();
        for (int i = 0; i < nodes.Length; i++)
        {
            var node = nodes[i];
            var readers = node.GetReaders();
            if (readers.Count == 0 || !needsRead(node))
            {
                cached.Add((i, node));
                continue;
            }

            var key = readers[readers.Count - 1];
            if (!groups.TryGetValue(key, out var list))
            {
                groups.Add(key, list = new List<(TreeNode, List<int>)>());
            }

            int existing = mergeDuplicates ? list.FindIndex(e => ReferenceEquals(e.Item1, node)) : -1;
            if (existing >= 0)
            {
                list[existing].Item2.Add(i);
            }
            else
            {
                list.Add((node, new List<int> { i }));
            }
        }

        return (groups, cached);
    }

    /// <summary>Adds the nodes to a subscription and tells the innermost readers of the nodes.</summary>
    internal void AddToSubscription(NodeSubscription subscription, List<(TreeNode, TreeNode)> pairs)
    {
        var created = new Dictionary<ICodabixNodeReader, List<(ICodabixNode, int?, bool)>>();
        var modified = new Dictionary<ICodabixNode, ICodabixNodeReader>();
        foreach (var pair in pairs)
        {
            var node = pair.Item1;
            bool first = node.GetSubscriptions().Count == 0;
            var oldInterval = node.GetShortestInterval();
            var oldForce = node.HasForceUpdateSubscription();
            node.GetSubscriptions().Add(subscription);
            subscription.NodeList.Add(pair);
            var reader = node.GetInnermostReader();
            if (reader == null)
            {
                continue;
            }

            if (first)
            {
                Add(created, reader, (node, node.GetShortestInterval(), node.HasForceUpdateSubscription()));
            }
            else if (oldInterval != node.GetShortestInterval() || oldForce != node.HasForceUpdateSubscription())
            {
                modified[node] = reader;
            }
        }

        using (EnterAccessLevel(CodabixNodeLockAccessLevel.Subscriptions))
        {
            foreach (var (reader, list) in created)
            {
                reader.SubscriptionCreated(list);
            }

            foreach (var group in modified.GroupBy(static m => m.Value))
            {
                group.Key.SubscriptionModified(group.Select(static m => (m.Key, ((TreeNode)m.Key).GetShortestInterval(), ((TreeNode)m.Key).HasForceUpdateSubscription())).ToArray());
            }
        }

        subscription.SetActive(true);
    }

    /// <summary>Removes nodes from a subscription (<paramref name="add"/> false) and tells the innermost readers of the nodes.</summary>
    internal void ChangeSubscription(NodeSubscription subscription, (TreeNode, TreeNode)[] pairs, bool add)
    {
        if (add)
        {
            AddToSubscription(subscription, pairs.ToList());
            return;
        }

        var removed = new Dictionary<ICodabixNodeReader, List<ICodabixNode>>();
        var modified = new Dictionary<ICodabixNodeReader, List<(ICodabixNode, int?, bool)>>();
        foreach (var pair in pairs)
        {
            var node = pair.Item1;
            subscription.NodeList.Remove(pair);
            if (!node.GetSubscriptions().Remove(subscription))
            {
                continue;
            }

            var reader = node.GetInnermostReader();
            if (reader == null)
            {
                continue;
            }

            if (node.GetSubscriptions().Count == 0)
            {
                if (!removed.TryGetValue(reader, out var list))
                {
                    removed.Add(reader, list = new List<ICodabixNode>());
                }

                list.Add(node);
            }
            else
            {
                Add(modified, reader, (node, node.GetShortestInterval(), node.HasForceUpdateSubscription()));
            }
        }

        using (EnterAccessLevel(CodabixNodeLockAccessLevel.Subscriptions))
        {
            foreach (var (reader, list) in removed)
            {
                reader.SubscriptionRemoved(list);
            }

            foreach (var (reader, list) in modified)
            {
                reader.SubscriptionModified(list);
            }
        }
    }

    private static void Add<TKey, TValue>(Dictionary<TKey, List<TValue>> dictionary, TKey key, TValue value)
    {
        if (!dictionary.TryGetValue(key, out var list))
        {
            dictionary.Add(key, list = new List<TValue>());
        }

        list.Add(value);
    }

    /// <summary>Runs a tree change in the current (or an own) transaction.</summary>
    internal void RunTreeChange(Action action)
    {
        ThrowIfDisposed();
        RunInTransaction(action);
    }

    internal void SetCallbackActive(bool value) => callbackActive = value;

    #endregion

    #region Helper classes of the public operations

    private sealed partial class ReadState
    {
        internal void OnValuesRead(IReadOnlyList<CodabixNodeValue> result)
        {
            lock (syncLock)
            {
                values = result;
                Thread.MemoryBarrier();
                try
                {
                    completion.Release();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }

    private sealed partial class SyncWriteState
    {
        internal void OnValuesWritten(IReadOnlyList<CodabixNodeValueStatus?> statuses)
        {
            lock (syncLock)
            {
                results = statuses;
                Thread.MemoryBarrier();
                try
                {
                    completion.Release();
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }

    private sealed partial class WriteCallbackState
    {
        internal void OnValuesWritten(IReadOnlyList<CodabixNodeValueStatus?> statuses)
        {
            bool inSession = !session.IsDisposed && !session.IsSuspended && ReferenceEquals(NodeStore.GetCurrentLockSession(), session);
            if (!inSession)
            {
                completed(statuses);
                return;
            }

            session.SetCallbackActive(true);
            try
            {
                using (session.EnterAccessLevel(accessLevel))
                {
                    completed(statuses);
                }
            }
            finally
            {
                session.SetCallbackActive(false);
            }
        }
    }

    private sealed partial class CommandCompletion
    {
        internal void Complete(Exception exception)
        {
            if (exception != null)
            {
                completionSource.TrySetException(exception);
            }
            else
            {
                completionSource.TrySetResult();
            }
        }
    }

    private sealed partial class ReadRequestState
    {
        /// <summary>Gets whether the value of a node must be read from its reader (it is older than the maximum age).</summary>
        internal bool NeedsRead(TreeNode node)
        {
            if (depth == null)
            {
                return false;
            }

            var value = node.GetStoredValue();
            if (value == null || depth.Value <= 0)
            {
                return true;
            }

            return (startedUtc - value.Timestamp).TotalMilliseconds > depth.Value;
        }

        internal void Complete()
        {
            if (Interlocked.Increment(ref completedCount) != totalCount)
            {
                return;
            }

            bool inSession = !session.IsDisposed && !session.IsSuspended && ReferenceEquals(NodeStore.GetCurrentLockSession(), session);
            if (inSession)
            {
                session.SetCallbackActive(true);
            }

            try
            {
                callback?.Invoke(results);
            }
            finally
            {
                if (inSession)
                {
                    session.SetCallbackActive(false);
                }
            }
        }
    }

    private sealed partial class ReadCompletionState
    {
        /// <summary>Lets the reader of the group read its nodes; the values are collected once it has finished.</summary>
        internal void ReadGroup()
        {
            var reader = entry.Key.Item1;
            var nodes = entry.Value.Select(static e => (ICodabixNode)e.Item1).ToArray();
            Task task;
            try
            {
                task = reader.ReadValuesAsync(nodes) ?? Task.CompletedTask;
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                task = Task.FromException(ex);
            }

            continuation = Collect;
            if (task.IsCompleted)
            {
                Collect(task);
            }
            else
            {
                task.ContinueWith(continuation, TaskScheduler.Default);
            }
        }

        private void Collect(Task task)
        {
            var error = task.IsFaulted ? task.Exception?.GetBaseException() : null;
            foreach (var (node, indices) in entry.Value)
            {
                var value = error != null
                    ? new CodabixNodeValue(null, new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, error.Message))
                    : node.GetStoredValue();
                foreach (var index in indices)
                {
                    request.results[index] = value;
                }
            }

            request.Complete();
        }
    }

    private sealed partial class NodeCapture
    {
        internal bool MatchesNode(CodabixNodeArgument argument) => argument != null && TreeNode.IsNameEqual(argument.Name, node.GetName());
    }

    private sealed partial class TypeDeletion
    {
        internal void Run()
        {
            session.DeleteTypeCore(type);
            onDeleted?.Invoke();
        }
    }

    private sealed partial class DelegateCache
    {
        internal TreeNode SelectNode(ICodabixNode node) => NodeResolver.GetTreeNode(node);

        internal CodabixNodeArgument SelectArgument((CodabixNodeArgument, TreeNode) pair) => pair.Item1;

        internal CodabixNodeArgument SelectPairArgument((CodabixNodeArgument, TreeNode) pair) => pair.Item1;

        /// <summary>Selects the argument nodes of a command (the value nodes of its argument folders).</summary>
        internal bool IsArgumentNode(TreeNode node) => !node.GetNodeType().IsFolderNode() && !node.IsDetached();

        /// <summary>Selects the output arguments that belong to an argument node (their values are written to it).</summary>
        internal bool IsOutputArgument((CodabixNodeArgument, TreeNode) pair) => pair.Item2 != null;
    }

    private sealed partial class CommandExecution
    {
        /// <summary>
        /// Steps through the commands of the command node: gets the next step (a command to run, then the completion),
        /// or null when all steps ran. Called with null, it starts running the steps in the background.
        /// </summary>
        internal Func<bool, Task> Advance(bool? asynchronous)
        {
            if (asynchronous == null)
            {
                var runner = new CommandInvoker();
                runner.execution = this;
                runner.canExecuteAsync = NextStep();
                NodeStore.RunDetached(runner.RunAsync);

                return null;
            }

            return NextStep();
        }

        private Func<bool, Task> NextStep()
        {
            if (stage < commands.Count && !context.Handled)
            {
                var command = commands[stage++];
                var invoker = new CommandInvoker();
                invoker.command = command;
                invoker.asyncCommand = command as ICodabixNodeAsyncCommand;
                invoker.execution = this;
                return invoker.InvokeAsync;
            }

            if (stage <= commands.Count)
            {
                stage = commands.Count + 1;
                var completion = new CommandInvoker();
                completion.execution = this;
                return completion.InvokeAsync;
            }

            return null;
        }
    }

    #endregion
}
