/*
 * Keeps a node's registered commands, value converters, readers and writers, and each change
 * requires the node store's lock. Converters, readers and writers live in lists kept sorted by
 * ascending level, and a new entry goes after any entries of equal level, so the last reader is
 * the innermost one. When subscriptions exist, registering or unregistering the innermost reader
 * moves the node's subscription from the old innermost reader to the new one inside a
 * Subscriptions access level. Registration throws once the node is removed, while unregistration
 * still works.
 */
using Codabix;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using Lorvirix;

internal sealed partial class TreeNode : ICodabixNode
{
    #region "CodabixNode 1:1"

    /// <summary>
    /// Orders children by ordinal comparison of their names, so culture settings do not affect the
    /// order.
    /// </summary>
    private static readonly ComparisonComparer<TreeNode> childComparer = new ComparisonComparer<TreeNode>((x, y) => string.CompareOrdinal(x.name, y.name));
    /// <summary>
    /// These comparers look only at the level, so entries with equal levels compare equal, which is
    /// why the register methods step past equal runs instead of trusting the BinarySearch hit.
    /// </summary>
    private static readonly ComparisonComparer<(ICodabixNodeReader, int)> readerComparer = new ComparisonComparer<(ICodabixNodeReader, int)>((x, y) => x.Item2.CompareTo(y.Item2));
    private static readonly ComparisonComparer<(ICodabixNodeWriter, int)> writerComparer = new ComparisonComparer<(ICodabixNodeWriter, int)>((x, y) => x.Item2.CompareTo(y.Item2));
    private static readonly ComparisonComparer<ValueConverterEntry> converterComparer = new ComparisonComparer<ValueConverterEntry>((x, y) => x.Level.CompareTo(y.Level));

    private readonly NodeStore nodeStore;
    private readonly long? nodeId;
    private readonly Guid? nodeGuid;

    private bool isRemoved;
    private TreeNode parent;
    private string name;
    /// <summary>
    /// Volatile so GetNodePath, which reads it without checking the store lock, sees the most
    /// recently assigned path.
    /// </summary>
    private volatile CodabixNodePath nodePath;
    private readonly CodabixNodeIdentifier identifier;
    private TreeNode linkTarget;
    private string displayName;
    private string description;
    private string unit;
    private double? minimumValue;
    private double? maximumValue;
    private double? scalingFactor;
    private int? decimalPlaces;
    private string valueFormat;
    private long sortKey;
    private double? scalingOffset;
    private double? deadband;
    private string valueMapping;
    private int? historyInterval;
    private CodabixNodeHistoryOptions historyOptions;
    private double? historyDeadband;
    private long? historyMaximumCount;
    private long? historyMaximumAge;
    private CodabixNodeType nodeType;
    private CodabixType valueType;
    private object defaultValue;
    private CodabixType storedValueType;
    private CodabixNodeOperationAccess operationAccess;
    private CodabixNodePropertyAccess propertyReadAccess;
    private CodabixNodePropertyAccess propertyWriteAccess;
    private bool isValuePersistent;
    private ReadOnlyMemory<byte> serializedValue;
    private CodabixNodeValue currentValue;
    private (CodabixNodeValue, CodabixNodeValue, double?) lastValueChange;

    private readonly List<TreeNode> children = new List<TreeNode>();
    private readonly List<ICodabixNodeCommand> commands = new List<ICodabixNodeCommand>();
    private readonly List<ValueConverterEntry> valueConverters = new List<ValueConverterEntry>(2);
    /// <summary>
    /// Kept sorted ascending by Level; the last element is the innermost reader, the one that
    /// receives subscriptions.
    /// </summary>
    private readonly List<(ICodabixNodeReader Reader, int Level)> readers = new List<(ICodabixNodeReader Reader, int Level)>(2);
    private readonly List<(ICodabixNodeWriter Writer, int Level)> writers = new List<(ICodabixNodeWriter Writer, int Level)>(2);
    private readonly List<(Codabix.EventHandler<ICodabixNode, CodabixNodePropertyChangedEventArgs>, CodabixNodeLockAccessLevel)> propertyChangedHandlers = new List<(Codabix.EventHandler<ICodabixNode, CodabixNodePropertyChangedEventArgs>, CodabixNodeLockAccessLevel)>();
    private readonly List<(Codabix.EventHandler<ICodabixNode, CodabixNodeChildrenChangedEventArgs>, CodabixNodeLockAccessLevel)> childrenChangedHandlers = new List<(Codabix.EventHandler<ICodabixNode, CodabixNodeChildrenChangedEventArgs>, CodabixNodeLockAccessLevel)>();
    private readonly List<(Codabix.EventHandler<ICodabixNode, CodabixNodeValueChangedEventArgs>, CodabixNodeLockAccessLevel)> valueChangedHandlers = new List<(Codabix.EventHandler<ICodabixNode, CodabixNodeValueChangedEventArgs>, CodabixNodeLockAccessLevel)>();
    private readonly List<NodeSubscription> subscriptions = new List<NodeSubscription>(4);
    private readonly List<TreeNode> linkedNodes = new List<TreeNode>(4);

    public TreeNode(NodeStore engine, long? nodeId, Guid? nodeGuid)
    {
        nodeStore = engine;
        this.nodeId = nodeId;
        this.nodeGuid = nodeGuid;
        // When nodeId has a value nodeGuid must have one too, since nodeGuid.Value is read
        // unconditionally; a node without an id gets a null identifier.
        identifier = nodeId == null ? null : new CodabixNodeIdentifier(nodeId.Value, nodeGuid.Value);
    }

    public CodabixNodeIdentifier Identifier
    {
        // After removal is committed, callers get null even though the stored identifier keeps its
        // value.
        get => isRemovalCommitted ? null : identifier;
    }

    public void RegisterCommand(ICodabixNodeCommand command)
    {
        Guard.DenyNull(command, StringTable.GetString2(-1202330271));

        nodeStore.ThrowIfLockNotHeld();

        // Adding to a removed node throws InvalidOperationException, while UnregisterCommand has
        // no such check.
        if (isRemoved)
            throw new InvalidOperationException(StringTable.GetString2(-1202337885));

        commands.Add(command);
    }

    public bool UnregisterCommand(ICodabixNodeCommand command)
    {
        Guard.DenyNull(command, StringTable.GetString2(-1202330271));

        nodeStore.ThrowIfLockNotHeld();

        // Removes only the first matching instance and returns false when the command was not
        // registered.
        return commands.Remove(command);
    }

    public void RegisterValueConverter(ICodabixNodeValueConverter converter, int level = 0)
    {
        Guard.DenyNull(converter, StringTable.GetString2(-1202337705));

        nodeStore.ThrowIfLockNotHeld();

        if (isRemoved)
            throw new InvalidOperationException(StringTable.GetString2(-1202337689));

        ValueConverterEntry entry = new ValueConverterEntry(converter, level);

        /* Find a good place within the sorted collection to place the new entry in.
         * After BinarySearch the index might point at one of several consecutive equal elements therefore
         * it is moved forward past them so that the new entry is placed after them.
         */

        int index = valueConverters.BinarySearch(entry, converterComparer);
        // A negative result is the bitwise complement of the insertion point: with levels [0, 5]
        // and a new level 3, BinarySearch returns ~1 and the entry goes to index 1.
        if (index < 0)
        {
            index = ~index;
        }
        else
        {
            // With levels [0, 0, 5] and a new level 0, BinarySearch may land on index 0 or 1;
            // either way the loop stops at 2, so the new entry follows the existing level-0
            // converters and registration order is kept among equals.
            while (index < valueConverters.Count && converterComparer.Compare(valueConverters[index], entry) == 0)
            {
                index++;
            }
        }

        // Finally insert the entry at the best place within the sorted collection
        valueConverters.Insert(index, entry);
    }

    public bool UnregisterValueConverter(ICodabixNodeValueConverter converter, int level = 0)
    {
        Guard.DenyNull(converter, StringTable.GetString2(-1202337705));

        nodeStore.ThrowIfLockNotHeld();

        // Both converter and level must match, so a converter registered at level 2 is not removed
        // by a call using the default level 0; only the first match is removed.
        int index = valueConverters.FindIndex((x) => x.Converter == converter && x.Level == level);
        if (index >= 0)
        {
            valueConverters.RemoveAt(index);

            return true;
        }

        return false;
    }

    public void RegisterReader(ICodabixNodeReader reader)
    {
        Guard.DenyNull(reader, StringTable.GetString2(-1202337757));

        // Uses the reader's own Level; the single-argument UnregisterReader finds this entry only
        // if Level still returns the same value then.
        RegisterReader(reader, reader.Level);
    }

    public void RegisterReader(ICodabixNodeReader reader, int level)
    {
        Guard.DenyNull(reader, StringTable.GetString2(-1202337757));

        nodeStore.ThrowIfLockNotHeld();

        if (isRemoved)
            throw new InvalidOperationException(StringTable.GetString2(-1202337746));

        // Grab access to the outer scope node reader
        ICodabixNodeReader outerScopeReader = GetInnermostReader();

        // Find a right spot within the 'readers' collection with a binary search
        var addReader = ValueTuple.Create(reader, level);
        // The outer scope reader was taken before this insert because afterwards the last slot may
        // already hold the new reader.
        int index = readers.BinarySearch(addReader, readerComparer);
        if (index < 0)
        {
            // Flip the result if the value has not been found with the binary search
            index = ~index;
        }
        else
        {
            // Move behind the last equal entry when there are duplicates
            while (index < readers.Count && readerComparer.Compare(readers[index], addReader) == 0)
            {
                // Same placement rule as for converters: a newer reader sharing the highest level
                // lands after the older ones and becomes innermost.
                index++;
            }
        }

        // Insert the new entry into the right spot
        readers.Insert(index, addReader);

        // Subscriptions exist?
        if (GetSubscriptions().Count > 0)
        {
            // The very new reader is the innermost reader
            if (index == readers.Count - 1)
            {
                // Obtain the common required information
                int? subscriptionKeepAlive = GetShortestInterval();
                // The handoff runs only when the new reader landed in the last slot; a reader
                // placed before a higher-level one gets no subscription call. The keep-alive
                // interval and force-update flag come from the node's current subscriptions.
                bool subscriptionRemoteLoad = HasForceUpdateSubscription();

                // The old reader drops the node before the new reader receives it, both inside the
                // Subscriptions access level.
                using (NodeStore.GetCurrentLockSession().EnterAccessLevel(CodabixNodeLockAccessLevel.Subscriptions))
                {
                    // Unsubscribe the outer scope node reader if required
                    outerScopeReader?.SubscriptionRemoved(new ICodabixNode[] { this });

                    // Subscribe the new node reader
                    reader.SubscriptionCreated(new (ICodabixNode, int?, bool)[] { (this, subscriptionKeepAlive, subscriptionRemoteLoad) });
                }
            }
        }
    }

    public bool UnregisterReader(ICodabixNodeReader reader)
    {
        Guard.DenyNull(reader, StringTable.GetString2(-1202337757));

        return UnregisterReader(reader, reader.Level);
    }

    public bool UnregisterReader(ICodabixNodeReader reader, int level)
    {
        Guard.DenyNull(reader, StringTable.GetString2(-1202337757));

        // No isRemoved check here, so readers can still be detached from a removed node.
        nodeStore.ThrowIfLockNotHeld();

        int index = readers.FindIndex((x) => x.Reader == reader && x.Level == level);
        if (index >= 0)
        {
            // After RemoveAt, index equals readers.Count only if the removed entry was last: with
            // three readers, removing index 2 leaves Count 2 and triggers the handoff, while
            // removing index 1 does not.
            readers.RemoveAt(index);

            // Subscriptions exist?
            if (GetSubscriptions().Count > 0)
            {
                // The removed reader was the innermost node reader?
                if (index == readers.Count)
                {
                    // Grab access to the innermost node reader
                    ICodabixNodeReader innermostReader = readers.Count > 0 ? readers[readers.Count - 1].Reader : null;

                    // Obtain the common required information
                    int? subscriptionKeepAlive = GetShortestInterval();
                    // If no readers remain, innermostReader is null and the node is only
                    // unsubscribed from the removed reader.
                    bool subscriptionRemoteLoad = HasForceUpdateSubscription();

                    using (NodeStore.GetCurrentLockSession().EnterAccessLevel(CodabixNodeLockAccessLevel.Subscriptions))
                    {
                        // Unsubscribe the now removed node reader
                        reader.SubscriptionRemoved(new ICodabixNode[] { this });

                        // Update the subscription object of the new innermost node reader
                        innermostReader?.SubscriptionCreated(new (ICodabixNode, int?, bool)[] { (this, subscriptionKeepAlive, subscriptionRemoteLoad) });
                    }
                }
            }

            return true;
        }

        return false;
    }

    public void RegisterWriter(ICodabixNodeWriter writer)
    {
        Guard.DenyNull(writer, StringTable.GetString2(-1202337565));

        RegisterWriter(writer, writer.Level);
    }

    public void RegisterWriter(ICodabixNodeWriter writer, int level)
    {
        Guard.DenyNull(writer, StringTable.GetString2(-1202337565));

        nodeStore.ThrowIfLockNotHeld();

        if (isRemoved)
            throw new InvalidOperationException(StringTable.GetString2(-1202337554));

        // Writers use the same sorted insertion that keeps equal levels in registration order, but
        // registering one causes no subscription handling.
        var addWriter = ValueTuple.Create(writer, level);

        /* Find a good place within the sorted collection to place the new entry in.
         * After BinarySearch the index might point at one of several consecutive equal elements therefore
         * it is moved forward past them so that the new entry is placed after them.
         */

        int index = writers.BinarySearch(addWriter, writerComparer);
        if (index < 0)
        {
            index = ~index;
        }
        else
        {
            while (index < writers.Count && writerComparer.Compare(writers[index], addWriter) == 0)
            {
                index++;
            }
        }

        // Finally insert the entry at the best place within the sorted collection
        writers.Insert(index, addWriter);
    }

    public bool UnregisterWriter(ICodabixNodeWriter writer)
    {
        Guard.DenyNull(writer, StringTable.GetString2(-1202337565));

        return UnregisterWriter(writer, writer.Level);
    }

    public bool UnregisterWriter(ICodabixNodeWriter writer, int level)
    {
        Guard.DenyNull(writer, StringTable.GetString2(-1202337565));

        nodeStore.ThrowIfLockNotHeld();

        // Matches instance and level as the reader case does, and returns false when nothing
        // matched.
        int index = writers.FindIndex((x) => x.Writer == writer && x.Level == level);
        if (index >= 0)
        {
            writers.RemoveAt(index);

            return true;
        }

        return false;
    }

    public CodabixNodePath GetNodePath()
    {
        return nodePath;
    }

    public override string ToString()
    {
        // A node without an id yields a fixed string; otherwise the id is formatted with the
        // invariant culture and combined with the node path.
        return nodeId == null ? StringTable.GetString2(-1202337416) : $"{StringTable.GetString2(-1202329251)}{nodeId.Value.ToInvariantString()}{StringTable.GetString2(-1202337423)}{nodePath}";
    }

    #endregion

    private sealed class DirectoryNode
    {
        private string name;
        private string fullPath;
        private bool isLoaded;
        private readonly List<DirectoryNode> children = new List<DirectoryNode>();

        public DirectoryNode()
        {
        }
    }
}
