using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Codabix;
using Lorvirix;

/// <summary>
/// The node service the engine exports (ICodabixNodeService): it owns the node store, which it starts (loading the
/// node tree from the project database) and stops with the service host.
/// </summary>
internal sealed partial class NodeService : ICodabixServiceHost
{
    /// <summary>The longest node name (the length of a type name, <see cref="CodabixType.MaxNameLength"/>).</summary>
    internal const int NodeNameLengthLimit = CodabixType.MaxNameLength;

    private readonly object lifecycleSync = new object();
    private NodeStore store;
    private NodeValueStore valueStore;
    private bool stopped;

    private NodeStore nodeStore
    {
        get
        {
            var current = store;
            if (current != null)
            {
                return current;
            }

            lock (lifecycleSync)
            {
                if (stopped)
                {
                    throw new ObjectDisposedException(nameof(NodeService), "The node service has been stopped.");
                }

                if (store == null)
                {
                    var created = NodeStore.Create(this);
                    created.Start();
                    store = created;
                }

                return store;
            }
        }
    }

    public int MaxNodeNameLength => NodeNameLengthLimit;

    public int MaxNodeDisplayNameLength => CodabixType.MaxDisplayNameLength;

    public int MaxNodeDescriptionLength => 4000;

    public int MaxNodeLocationLength => CodabixType.MaxDisplayNameLength;

    public ICodabixNodeLock CurrentNodeLock
    {
        get
        {
            var session = NodeStore.GetCurrentLockSession();
            return session != null && ReferenceEquals(session.GetStore(), store) ? session : null;
        }
    }

    public ICodabixNodeLock EnterLock(CodabixNodeLockMode mode = CodabixNodeLockMode.Read)
        => this.nodeStore.EnterLock(mode, CodabixNodeLockAccessLevel.Plugin);

    /// <remarks>Not an async method: the execution flow of the caller must get its session slot before the lock is awaited.</remarks>
    public Task<ICodabixNodeLock> EnterLockAsync(CodabixNodeLockMode mode = CodabixNodeLockMode.Read)
        => AsLockTask(this.nodeStore.EnterLockAsync(mode, CodabixNodeLockAccessLevel.Plugin));

    /// <summary>Opens a node lock session (the engine's own handlers use it).</summary>
    internal Task<ICodabixNodeSession> OpenSessionAsync(CodabixNodeLockMode mode, CodabixNodeLockAccessLevel accessLevel)
        => this.nodeStore.OpenSessionAsync(mode, accessLevel);

    /// <summary>Opens a node lock session (the configuration API).</summary>
    internal Task<ICodabixNodeSession> AcquireLockAsync(CodabixNodeLockMode mode, CodabixNodeLockAccessLevel accessLevel)
        => this.nodeStore.OpenSessionAsync(mode, accessLevel);

    /// <summary>Prepares a node structure with no options (see <see cref="PrepareNodeCore"/>).</summary>
    public void PrepareNode(CodabixNodeStructure node) => this.PrepareNodeCore(node, CodabixPrepareNodeOptions.None, null, false);

    internal Task<ICodabixNodeLock> LockNodeAsync(ICodabixNode node, CodabixNodeLockAccessLevel accessLevel)
    {
        Guard.DenyNull(node, nameof(node), false);
        return AsLockTask(this.nodeStore.EnterLockAsync(CodabixNodeLockMode.Write, accessLevel));
    }

    private static async Task<ICodabixNodeLock> AsLockTask(Task<ICodabixNodeSession> task) => await task.ConfigureAwait(false);

    /// <summary>Gets the access to the stored (history) values of the nodes.</summary>
    internal NodeValueStore GetValueStore() => valueStore ??= new NodeValueStore(this);

    private void WriteNodeValuesScheduledCore(IReadOnlyList<CodabixWriteNodeValueTuple> valueTuples)
    {
        this.nodeStore.WriteValuesScheduled(valueTuples, null, CodabixWriteNodeValueMode.Normal);
    }

    /// <summary>
    /// Prepares a node structure before it is created or applied: trims the names, clears a display name equal to
    /// the name, gives a duplicate name a number (with RenameDuplicates) and stores a user value type that is not yet
    /// known (unless SkipCheckTypeExistence).
    /// </summary>
    private void PrepareNodeCore(CodabixNodeStructure structure, CodabixPrepareNodeOptions options, ICodabixNode blockRootNode, bool isChild)
    {
        Guard.DenyNull(structure, nameof(structure), false);

        if (structure.NameIsSet && structure.Name != null && (options.IsSet(CodabixPrepareNodeOptions.StripNames) || !isChild))
        {
            structure.Name = structure.Name.Trim();
        }

        if (options.IsSet(CodabixPrepareNodeOptions.StripNames) && structure.DisplayNameIsSet && structure.DisplayName != null)
        {
            structure.DisplayName = structure.DisplayName.Trim();
        }

        if (options.IsSet(CodabixPrepareNodeOptions.ClearRedundantNames) && structure.DisplayNameIsSet && structure.NameIsSet
            && string.Equals(structure.DisplayName, structure.Name, StringComparison.Ordinal))
        {
            structure.DisplayName = null;
        }

        if (structure.NameIsSet && structure.Name != null && structure.Name.Length > this.MaxNodeNameLength)
        {
            throw new ArgumentException("The node name '" + structure.Name + "' is longer than " + this.MaxNodeNameLength + " characters.");
        }

        var currentStore = this.nodeStore;
        if (options.IsSet(CodabixPrepareNodeOptions.RenameDuplicates) && structure.NameIsSet && structure.Name != null
            && structure.ParentIdentifierIsSet && structure.ParentIdentifier is not null)
        {
            var parent = currentStore.GetRootNode().Query(structure.ParentIdentifier, false);
            var existing = (TreeNode)NodeResolver.GetTreeNode(blockRootNode);
            if (parent != null)
            {
                var baseName = structure.Name;
                for (int i = 2; parent.FindChild(structure.Name, false) is { } sibling && !ReferenceEquals(sibling, existing); i++)
                {
                    structure.Name = baseName + " (" + i.ToInvariantString() + ")";
                }
            }
        }

        if (!options.IsSet(CodabixPrepareNodeOptions.SkipCheckTypeExistence))
        {
            if (structure.ValueTypeIsSet && structure.ValueType != null)
            {
                structure.ValueType = currentStore.EnsureTypeRegistered(structure.ValueType);
            }

            if (structure.PathTypeIsSet && structure.PathType != null)
            {
                structure.PathType = currentStore.EnsureTypeRegistered(structure.PathType);
            }
        }

        if (!options.IsSet(CodabixPrepareNodeOptions.SkipCheckTypeAttributes) && structure.TypeIsSet && structure.Type.IsFolderNode()
            && structure.ValueTypeIsSet && structure.ValueType != null)
        {
            throw new ArgumentException("A folder node cannot have a value type.");
        }
    }

    #region Service life cycle

    public void Start(Action<string> log)
    {
        log?.Invoke("Loading the node tree");
        _ = this.nodeStore;
    }

    public void Stop(Action<string> log)
    {
        NodeStore current;
        lock (lifecycleSync)
        {
            current = store;
            store = null;
            valueStore = null;
            stopped = true;
        }

        if (current != null)
        {
            log?.Invoke("Stopping the node store");
            current.Dispose();
        }
    }

    public IEnumerable<T> GetServices<T>() where T : ICodabixService
    {
        if (this is T service)
        {
            yield return service;
        }
    }

    #endregion
}

/// <summary>The stored (history) values of the nodes, as the REST interface reads them.</summary>
internal sealed class NodeValueStore
{
    private readonly NodeService service;

    public NodeValueStore(NodeService service)
    {
        this.service = service;
    }

    /// <summary>Reads the history values of a node in a time range (at most <paramref name="maxCount"/>; newest first with <paramref name="descending"/>).</summary>
    public IReadOnlyList<CodabixStoredNodeValue> QueryStoredValues(ICodabixNode node, DateTime? startTime, DateTime? endTime, int? maxCount, bool descending)
    {
        return service.ReadHistoryValuesCore(node, startTime, endTime, maxCount, descending).ToList();
    }
}

internal sealed partial class NodeService
{
    internal IEnumerable<CodabixStoredNodeValue> ReadHistoryValuesCore(ICodabixNode node, DateTime? startTime, DateTime? endTime, int? maxCount, bool descending)
        => this.nodeStore.ReadHistoryValues(node, startTime, endTime, maxCount, descending);
}
