/*
 * Wraps a node lock for one signed-in user, answers whether that user may read or write given
 * nodes, and passes node operations through to the lock. The constructor enters the full access
 * level and, for users outside the admin role, builds one table per user group: each node the
 * group grants, with the group's access type, plus every node reached upward from it through
 * parents and virtual link sources, at read level. Read and write checks look for the node, or one
 * of its parents, among those entries. Admins get an empty table and pass every check by role.
 * Disposing releases the access level context, then the lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Codabix.Web;

public class NodeAccess : IDisposable
{
    private readonly ICodabixNodeLockAccessLevelContext accessLevelContext;
    private readonly ICodabixNodeLock nodeLock;
    /// <summary>
    /// Keyed by user group, then by a node's local identifier; hasParent marks entries whose
    /// descendants also inherit access, and it is true only for nodes a group grants directly.
    /// </summary>
    private readonly IReadOnlyDictionary<ICodabixUserGroup, IReadOnlyDictionary<long, (ICodabixNode nodeInfo, bool hasParent, CodabixUserGroupAccessType accessType)>> userGroupNodeAccessMap;

    public NodeAccess(ICodabixNodeLock nodeLock, ClaimsPrincipal user, ICodabixUser codabixUser)
    {
        this.nodeLock = nodeLock;
        this.User = user;
        this.CodabixUser = codabixUser;

        // The access level is held for the whole life of this object and released in Dispose; if
        // building the table throws, it is released here and the exception rethrown, leaving the
        // lock itself to the caller.
        this.accessLevelContext = this.nodeLock.EnterAccessLevel(CodabixNodeLockAccessLevel.Full);
        try
        {
            if (!this.User.IsInRole(CodabixConstants.Admin))
                this.userGroupNodeAccessMap = this.CreateNodeAccessMap(this.CodabixUser);
            else
                this.userGroupNodeAccessMap = new Dictionary<ICodabixUserGroup, IReadOnlyDictionary<long, (ICodabixNode nodeInfo, bool hasParent, CodabixUserGroupAccessType accessType)>>();
        }
        catch
        {
            this.accessLevelContext.Dispose();
            throw;
        }
    }

    public ClaimsPrincipal User { get; }

    public ICodabixUser CodabixUser { get; }

    public ICodabixNode RootNode => this.nodeLock.RootNode;

    private bool TryAddAncestorNodes(ICodabixUserGroup userGroup, ICodabixNode node)
    {
        return this.TryAddAncestorNodes(userGroup, node, false);
    }

    /// <summary>
    /// Matches when the node is an entry itself, or when an ancestor of the node is an entry with
    /// hasParent set. With requireWrite, entries lacking the WRITE flag are skipped, so the
    /// read-level ancestor entries never grant write.
    /// </summary>
    private bool TryAddAncestorNodes(ICodabixUserGroup userGroup, ICodabixNode node, bool requireWrite)
    {
        foreach (var kv in this.userGroupNodeAccessMap[userGroup])
        {
            var n = kv.Value;
            if (requireWrite && !n.accessType.HasFlag(CodabixUserGroupAccessType.WRITE))
                continue;
            if (node.Identifier == n.nodeInfo.Identifier)
                return true;

            // Entries added only as ancestors have hasParent false, so they make that single node
            // readable but not its descendants.
            if (n.hasParent)
            {
                for (var parent = node.Parent; parent != null; parent = parent.Parent)
                {
                    if (parent.Identifier == n.nodeInfo.Identifier)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Combines an entry into the map by local identifier: hasParent stays true once either side
    /// has it, and the larger access type wins.
    /// </summary>
    internal static void MergeAccessEntry((ICodabixNode nodeInfo, bool hasParent, CodabixUserGroupAccessType accessType) sourceNodeInfo, Dictionary<long, (ICodabixNode nodeInfo, bool hasParent, CodabixUserGroupAccessType accessType)> nodeMap)
    {
        if (!nodeMap.TryGetValue(sourceNodeInfo.nodeInfo.Identifier.Local, out var nodeInfo))
        {
            nodeInfo = (sourceNodeInfo.nodeInfo, sourceNodeInfo.hasParent, sourceNodeInfo.accessType);
        }
        else
        {
            if (sourceNodeInfo.hasParent && !nodeInfo.hasParent)
                nodeInfo.hasParent = true;

            if (sourceNodeInfo.accessType > nodeInfo.accessType)
                nodeInfo.accessType = sourceNodeInfo.accessType;
        }
        nodeMap[sourceNodeInfo.nodeInfo.Identifier.Local] = nodeInfo;
    }

    /// <summary>
    /// Same merge rule as MergeAccessEntry. For example, a granted node first reached as READ with
    /// hasParent false and later added as a root with WRITE and true ends as WRITE and true, so the
    /// order of roots does not matter.
    /// </summary>
    private static void AddAncestor(ICodabixNode node, ICodabixUserGroup usergroup, CodabixUserGroupAccessType accessType, bool hasParent, ref NodeAccessTable data)
    {
        if (!data.entries.TryGetValue(node.Identifier.Local, out var nodeInfo))
        {
            nodeInfo = (node, hasParent, accessType);
        }
        else
        {
            if (hasParent && !nodeInfo.hasParent)
                nodeInfo.hasParent = true;
            if (accessType > nodeInfo.accessType)
                nodeInfo.accessType = accessType;
        }
        data.entries[node.Identifier.Local] = nodeInfo;
    }

    private IReadOnlyDictionary<long, (ICodabixNode nodeInfo, bool hasParent, CodabixUserGroupAccessType accessType)> CreateNodeAccessMap(ICodabixUserGroup userGroup)
    {
        var result = new NodeAccessTable
        {
            entries = new Dictionary<long, (ICodabixNode nodeInfo, bool hasParent, CodabixUserGroupAccessType accessType)>(),
        };
        // A group with access type None contributes an empty table.
        if (userGroup.AccessType != CodabixUserGroupAccessType.None)
        {
            foreach (var nodeQueryIdentifier in userGroup.NodeIdentifiers)
            {
                // Granted identifiers that resolve to no node are skipped.
                var rootNode = this.nodeLock.FindNode((CodabixNodeQueryIdentifier)nodeQueryIdentifier, CodabixFindNodeOptions.DoNotExtendChildEntries);
                if (rootNode == null)
                    continue;

                // Example: a WRITE grant on node C whose parent is B and grandparent A yields C
                // (WRITE, true), then B and A (READ, false), so the path down to C stays readable.
                AddAncestor(rootNode, userGroup, userGroup.AccessType, true, ref result);

                var queue = new Queue<ICodabixNode>();
                queue.Enqueue(rootNode);
                var first = true;
                // The visited set is fresh for each granted root and keeps cycles through virtual
                // link sources from looping forever.
                var visited = new HashSet<ICodabixNode>();
                while (queue.TryDequeue(out var node))
                {
                    if (!visited.Add(node))
                        continue;

                    // The root was added above with the group's own access type; skipping it here
                    // keeps that from being merged with READ.
                    if (!first)
                        AddAncestor(node, userGroup, CodabixUserGroupAccessType.READ, false, ref result);

                    first = false;

                    if (node.Parent != null)
                        queue.Enqueue(node.Parent);

                    foreach (var sourceNode in node.VirtualLinkSources)
                        queue.Enqueue(sourceNode);
                }
            }
        }
        return result.entries;
    }

    /// <summary>
    /// Each group's table is copied into a new dictionary through MergeAccessEntry, which joins any
    /// entries sharing a local identifier.
    /// </summary>
    private IReadOnlyDictionary<ICodabixUserGroup, IReadOnlyDictionary<long, (ICodabixNode nodeInfo, bool hasParent, CodabixUserGroupAccessType accessType)>> CreateNodeAccessMap(ICodabixUser user)
    {
        var result = new Dictionary<ICodabixUserGroup, IReadOnlyDictionary<long, (ICodabixNode nodeInfo, bool hasParent, CodabixUserGroupAccessType accessType)>>();
        foreach (var userGroup in user.UserGroups)
        {
            var userGroupNodeMap = this.CreateNodeAccessMap(userGroup);
            var userGroupResult = new Dictionary<long, (ICodabixNode nodeInfo, bool hasParent, CodabixUserGroupAccessType accessType)>();
            foreach (var sourceNodeInfo in userGroupNodeMap.Values)
                MergeAccessEntry(sourceNodeInfo, userGroupResult);
            result[userGroup] = userGroupResult;
        }
        return result;
    }

    /// <summary>
    /// Checks the admin role before lookup, so admins pass even for identifiers that resolve to no
    /// node.
    /// </summary>
    public bool CanRead(string identifier)
    {
        if (this.User.IsInRole(CodabixConstants.Admin))
            return true;

        return this.CanRead(this.FindNode(identifier));
    }

    public bool CanRead(ICodabixNode node)
    {
        if (this.User.IsInRole(CodabixConstants.Admin))
            return true;

        // Readable when any group with an access type other than None lists the node or one of its
        // hasParent ancestors.
        return this.CodabixUser.UserGroups.Where(f => f.AccessType != CodabixUserGroupAccessType.None).Any(f => this.TryAddAncestorNodes(f, node));
    }

    public bool CanWrite(string identifier)
    {
        if (this.User.IsInRole(CodabixConstants.Admin))
            return true;

        return this.CanWrite(this.FindNode(identifier));
    }

    public bool CanWrite(ICodabixNode node)
    {
        if (this.User.IsInRole(CodabixConstants.Admin))
            return true;

        // Only groups whose access type has the WRITE flag are searched, and within them only
        // entries with that flag count.
        return this.CodabixUser.UserGroups.Where(f => f.AccessType.HasFlag(CodabixUserGroupAccessType.WRITE)).Any(f => this.TryAddAncestorNodes(f, node, true));
    }

    /// <summary>
    /// None always passes and any value other than None, READ or WRITE always fails; the default
    /// asks for write access.
    /// </summary>
    public bool CanAccess(ICodabixNode node, CodabixUserGroupAccessType requiredAccessType = CodabixUserGroupAccessType.WRITE)
    {
        return requiredAccessType switch
        {
            CodabixUserGroupAccessType.None => true,
            CodabixUserGroupAccessType.READ => this.CanRead(node),
            CodabixUserGroupAccessType.WRITE => this.CanWrite(node),
            _ => false,
        };
    }

    public bool CanAccess(string identifier, CodabixUserGroupAccessType requiredAccessType = CodabixUserGroupAccessType.WRITE)
    {
        var node = this.FindNode(identifier);
        return this.CanAccess(node, requiredAccessType);
    }

    /// <summary>
    /// Every identifier is processed, so one failure does not stop the rest: missing nodes, denied
    /// nodes and exceptions thrown by lookup each become an error entry. The return value is true
    /// only when no identifier produced an error.
    /// </summary>
    public bool TryFindNodesAndCheckAccess(IEnumerable<string> identifiers, CodabixUserGroupAccessType requiredAccessType, out List<(string identifier, ICodabixNode node)> nodes, out List<(string identifier, Exception error)> errors)
    {
        nodes = new List<(string identifier, ICodabixNode node)>();
        errors = new List<(string identifier, Exception error)>();
        foreach (var identifier in identifiers)
        {
            try
            {
                var node = this.FindNode(identifier);
                if (node == null)
                    errors.Add((identifier, new KeyNotFoundException("Could not find node with identifier: " + identifier + ".")));
                else if (this.CanAccess(node, requiredAccessType))
                    nodes.Add((identifier, node));
                else
                    errors.Add((identifier, new UnauthorizedAccessException("Forbidden - you have no access for this node.")));
            }
            catch (Exception ex)
            {
                errors.Add((identifier, ex));
            }
        }
        if (errors.Count == 0)
            return true;

        return false;
    }

    public ICodabixNodeSubscription SubscribeNodes(IEnumerable<ICodabixNode> nodes, int? interval = null, bool forceUpdate = false)
    {
        return this.nodeLock.SubscribeNodes(nodes, interval, forceUpdate);
    }

    public void UnsubscribeNodes(ICodabixNodeSubscription subscription)
    {
        this.nodeLock.UnsubscribeNodes(subscription);
    }

    public void LinkNode(ICodabixNode node, ICodabixNode destinationNode)
    {
        this.nodeLock.LinkNode(node.Identifier.Local, destinationNode.Identifier.Local);
    }

    /// <summary>
    /// Calls LinkNode with a null destination.
    /// </summary>
    public void UnlinkNode(ICodabixNode node)
    {
        this.nodeLock.LinkNode(node.Identifier.Local, null);
    }

    /// <summary>
    /// Callers must dispose once done, since this releases the access level and the lock.
    /// </summary>
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    public ICodabixNode CreateNode(CreateNode nodeToCreated)
    {
        return this.nodeLock.CreateNode(nodeToCreated.GetCodabixNodeStructure());
    }

    public CodabixDeleteNodeResult DeleteNode(string id)
    {
        return this.nodeLock.DeleteNode(CodabixNodeQueryIdentifier.Parse(id));
    }

    public void UpdateNode(string id, UpdateNode nodeToUpdate)
    {
        this.nodeLock.UpdateNode(CodabixNodeQueryIdentifier.Parse(id), nodeToUpdate.GetCodabixNodeStructure());
    }

    public Task<IReadOnlyList<CodabixNodeValue>> ReadNodeValuesAsync(IEnumerable<ICodabixNode> nodes, int? timeToLive)
    {
        return this.nodeLock.ReadNodeValuesAsync(nodes, timeToLive);
    }

    public Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteNodeValuesAsync(IEnumerable<CodabixWriteNodeValueTuple> values)
    {
        return this.nodeLock.WriteNodeValuesAsync(values);
    }

    public Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteNodeValuesAsync(params CodabixWriteNodeValueTuple[] values)
    {
        return this.nodeLock.WriteNodeValuesAsync(values);
    }

    public Task ExecuteNodeCommandsAsync(ICodabixNode node, IEnumerable<CodabixNodeArgument> inputArguments, IEnumerable<CodabixNodeArgument> outputArguments)
    {
        return this.nodeLock.ExecuteNodeCommandsAsync(node.Identifier, inputArguments, outputArguments);
    }

    public ICodabixNodeLockTransaction BeginTransaction()
    {
        return this.nodeLock.BeginTransaction();
    }

    /// <summary>
    /// Parses the identifier, so a malformed string throws; the lookup passes both
    /// DoNotExtendChildEntries and DoNotCreateChildEntries, whereas the table build passes only
    /// DoNotExtendChildEntries.
    /// </summary>
    public ICodabixNode FindNode(string identifier)
    {
        return this.nodeLock.FindNode(CodabixNodeQueryIdentifier.Parse(identifier), CodabixFindNodeOptions.DoNotExtendChildEntries | CodabixFindNodeOptions.DoNotCreateChildEntries);
    }

    public bool TryFindNode(string identifier, out ICodabixNode result)
    {
        result = this.FindNode(identifier);
        return result != null;
    }

    public ICodabixNode FindNode(ICodabixNode baseNode, CodabixNodeQueryIdentifier identifier)
    {
        return baseNode.FindNode(identifier, CodabixFindNodeOptions.DoNotExtendChildEntries | CodabixFindNodeOptions.DoNotCreateChildEntries);
    }

    /// <param name="disposing">Whether or not the object is being disposed.</param>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
            return;

        // The lock is disposed in finally so it is released even if disposing the access level
        // context throws.
        try
        {
            var accessLevelContext = this.accessLevelContext;
            accessLevelContext.Dispose();
        }
        finally
        {
            this.nodeLock.Dispose();
        }
    }

    private struct NodeAccessTable
    {
        public Dictionary<long, (ICodabixNode nodeInfo, bool hasParent, CodabixUserGroupAccessType accessType)> entries;
    }
}
