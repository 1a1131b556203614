using System;
using System.Collections.Generic;
using System.Linq;
using Codabix;
using Codabix.Configuration;
using Lorvirix;

/// <summary>
/// The system nodes of the tree and the workers of the store that write to the databases.
/// </summary>
internal sealed partial class NodeStore
{
    /// <summary>
    /// The places of the system nodes: 'Nodes' (the root of the tree, seeded with the database as node 1) holds
    /// 'System', 'Devices', 'Exchange', 'Interfaces', 'Extensions' and 'Plugins'; 'Environment' is below 'System'.
    /// </summary>
    private static readonly (Guid Node, Guid? Parent)[] SystemNodePlaces =
    {
        (CodabixSystemNodeIdentifiers.MainNode, null),
        (CodabixSystemNodeIdentifiers.SystemNode, CodabixSystemNodeIdentifiers.MainNode),
        (CodabixSystemNodeIdentifiers.DevicesNode, CodabixSystemNodeIdentifiers.MainNode),
        (CodabixSystemNodeIdentifiers.ExchangeNode, CodabixSystemNodeIdentifiers.MainNode),
        (CodabixSystemNodeIdentifiers.InterfacesNode, CodabixSystemNodeIdentifiers.MainNode),
        (CodabixSystemNodeIdentifiers.ExtensionsNode, CodabixSystemNodeIdentifiers.MainNode),
        (CodabixSystemNodeIdentifiers.PluginsNode, CodabixSystemNodeIdentifiers.MainNode),
        (CodabixSystemNodeIdentifiers.EnvironmentNode, CodabixSystemNodeIdentifiers.SystemNode),
    };

    /// <summary>Creates the system nodes that the tree does not have yet.</summary>
    private void EnsureSystemNodes(NodeLockSession session)
    {
        session.RunInTransaction(() =>
        {
            foreach (var (guid, parentGuid) in SystemNodePlaces)
            {
                if (FindByGuid(guid) != null)
                {
                    continue;
                }

                var known = KnownNodeStructures[guid];
                TreeNode parent = parentGuid is Guid p ? FindByGuid(p) : rootNode;
                if (parent == null)
                {
                    continue;
                }

                var existing = parent.FindChild(known.Name, false);
                if (existing != null && guid == CodabixSystemNodeIdentifiers.MainNode)
                {
                    // the seeded root node has another global identifier: it becomes the main node
                    AdoptIdentity(session, existing, guid);
                    continue;
                }

                if (existing != null)
                {
                    continue;
                }

                var structure = new CodabixNodeStructure
                {
                    Guid = guid,
                    Name = known.Name,
                    DisplayName = known.DisplayName,
                    Description = known.Description,
                    Type = known.Type,
                };
                session.CreateNodeCore(structure, guid == CodabixSystemNodeIdentifiers.MainNode && FindById(MainNodeId) == null ? MainNodeId : null, parent);
            }
        });
    }

    /// <summary>Gives a node another global identifier (the node object is replaced by one with that identifier).</summary>
    private void AdoptIdentity(NodeLockSession session, TreeNode node, Guid guid)
    {
        var replacement = new TreeNode(this, node.GetLocalId()!.Value, guid);
        foreach (CodabixNodeProperty property in Enum.GetValues<CodabixNodeProperty>())
        {
            try
            {
                var value = node.GetProperty(property);
                replacement.SetProperty(property, value);
            }
            catch (ArgumentException)
            {
                // not a stored property
            }
            catch (InvalidCastException)
            {
            }
        }

        replacement.SetSecurityCode(node.GetSecurityCodeBytes());
        replacement.SetCurrentValue(node.GetStoredValue());
        replacement.IsValuePersistent = node.IsValuePersistent;

        var parent = node.GetParent();
        int index = parent.ChildList.IndexOf(node);
        parent.ChildList[index] = replacement;
        parent.InvalidateChildren();
        replacement.SetParent(parent);
        foreach (var child in node.ChildList)
        {
            replacement.ChildList.Add(child);
            child.SetParent(replacement);
        }

        node.ChildList.Clear();
        node.SetRemoved();
        UnregisterNode(node);
        RegisterNode(replacement);
        replacement.UpdatePath();
        session.Transaction.AddCommand(CreateUpdateNodeCommand(replacement));
    }

    /// <summary>Creates the database writer of the store (main database commands, last values and history values).</summary>
    private DbCommandPipeline CreateCommandPipeline()
    {
        const long maxBufferedHistoryBytes = 64L * 1024 * 1024;
        return new DbCommandPipeline(new RateLimiter(this), 1000, maxBufferedHistoryBytes, maxBufferedHistoryBytes,
            static ex => CodabixRuntimeLog.LogError("The database writer of the node store stopped: " + ex),
            static ex => CodabixRuntimeLog.LogError("The history writer of the node store stopped: " + ex));
    }

    /// <summary>Writes the current values of nodes that keep their history at an interval.</summary>
    internal void WriteIntervalHistory(IReadOnlyList<TreeNode> nodes)
    {
        if (isDisposed || !isStarted)
        {
            return;
        }

        PrepareFlow();
        using (var nodeLock = EnterLock(CodabixNodeLockMode.Write, CodabixNodeLockAccessLevel.System))
        {
            var session = (NodeLockSession)nodeLock;
            var now = DateTime.UtcNow;
            session.RunInTransaction(() =>
            {
                foreach (var node in nodes)
                {
                    var value = node.GetStoredValue();
                    if (!ContainsNode(node) || value == null)
                    {
                        continue;
                    }

                    var sample = value.Timestamp > node.LastHistoryTimestamp ? value : new CodabixNodeValue(value.Value, value.ValueType, value.Status, now);
                    session.Transaction.AddHistoryValue(CreateHistoryEntry(node, sample), false);
                    node.LastHistoryTimestamp = sample.Timestamp;
                }
            });
        }
    }
}
