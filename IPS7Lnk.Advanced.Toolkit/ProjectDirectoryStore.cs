using System;
using System.Collections.Generic;
using System.Linq;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed partial class ProjectDirectoryStore : ProjectStoreDirectoryBase
{
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private Dictionary<string, CompositeProjectStore> directories;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private List<SymbolicBlock> items;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private ReadOnlyBlockCollection itemsReadOnly;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private List<SymbolicBlock> rootItems;
    [System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
    private ReadOnlyBlockCollection rootItemsReadOnly;

    public ProjectDirectoryStore(Step7ProjectStore store, PlcProjectFormat format) : base(store, ResourceStrings.GetString(-1055693901), format)
    {
        this.directories = new Dictionary<string, CompositeProjectStore>();
        this.items = new List<SymbolicBlock>();
        this.itemsReadOnly = new ReadOnlyBlockCollection(this.items);
        this.rootItems = new List<SymbolicBlock>();
        this.rootItemsReadOnly = new ReadOnlyBlockCollection(this.rootItems);
    }

    protected override IPS7Lnk.Advanced.ProjectModel.PlcProjectStoreDirectory GetStoreDirectory(string name)
    {
        if (name.StartsWith(ResourceStrings.GetString(-1055693950), StringComparison.OrdinalIgnoreCase) && name.Length == 8)
        {
            string lowerInvariant = name.ToLowerInvariant();
            CompositeProjectStore directory;

            if (!this.directories.TryGetValue(lowerInvariant, out directory))
            {
                directory = new CompositeProjectStore(this, name, this.Format);
                this.directories.Add(lowerInvariant, directory);
            }
            return directory;
        }
        return base.GetStoreDirectory(name);
    }

    protected override void LoadCore()
    {
        this.items.Clear();
        this.rootItems.Clear();
        base.LoadCore();

        SymbolicBlock[] orderedItems = GetDirectories()
            .OfType<CompositeProjectStore>()
            .SelectMany(DelegateCache.directoryItems, DelegateCache.directoryItemResult)
            .OrderBy(DelegateCache.itemOrderKey)
            .ToArray();

        IEnumerable<FormattedRecord> files = GetDirectories()
            .OfType<CompositeProjectStore>()
            .SelectMany(DelegateCache.directoryFiles, DelegateCache.directoryFileResult)
            .OrderBy(DelegateCache.fileOrderKey)
            .ToArray()
            .Where(DelegateCache.fileFilter);

        foreach (FormattedRecord file in files)
        {
            FileCapture capture = new FileCapture();

            capture.file = file;
            if (orderedItems.Any(capture.Matches))
            {
                capture.file.SetState(ItemState.Referenced);
            }
        }
        this.items.AddRange(orderedItems);

        Triplet<int, PlcDeviceType, SymbolicBlock[]>[] groups = orderedItems
            .GroupBy(DelegateCache.itemGroupKey)
            .Select(DelegateCache.groupResult)
            .ToArray();
        Triplet<int, PlcDeviceType, SymbolicBlock[]> rootGroup = groups.FirstOrDefault(DelegateCache.groupFilter);

        if (rootGroup != null)
        {
            foreach (SymbolicBlock item in rootGroup.GetThird())
            {
                this.rootItems.Add(item);
            }
        }
        for (int index = 0; index < groups.Length; index++)
        {
            ItemGroupSlot slot = new ItemGroupSlot();

            slot.group = groups[index];
            if (!ReferenceEquals(slot.group, rootGroup))
            {
                SymbolicBlock parent = orderedItems.FirstOrDefault(slot.IsParent);

                if (parent != null)
                {
                    OwnedItemCollection children = parent.GetChildren();

                    foreach (SymbolicBlock child in slot.group.GetThird())
                    {
                        children.Add(child);
                    }
                }
            }
        }
        UpdateItems(orderedItems);
    }

    private sealed partial class ItemGroupSlot
    {
        public Triplet<int, PlcDeviceType, SymbolicBlock[]> group;
    }

    private sealed partial class DelegateCache
    {
        public static readonly DelegateCache Instance = new DelegateCache();
        public static readonly Func<CompositeProjectStore, IEnumerable<SymbolicBlock>> directoryItems = Instance.GetDirectoryItems;
        public static readonly Func<CompositeProjectStore, SymbolicBlock, SymbolicBlock> directoryItemResult = Instance.SelectDirectoryItem;
        public static readonly Func<SymbolicBlock, int> itemOrderKey = Instance.GetItemOrder;
        public static readonly Func<CompositeProjectStore, IEnumerable<FormattedRecord>> directoryFiles = Instance.GetDirectoryFiles;
        public static readonly Func<CompositeProjectStore, FormattedRecord, FormattedRecord> directoryFileResult = Instance.SelectDirectoryFile;
        public static readonly Func<FormattedRecord, int> fileOrderKey = Instance.GetFileOrder;
        public static readonly Func<FormattedRecord, bool> fileFilter = Instance.IsFileIncluded;
        public static readonly Func<SymbolicBlock, Pair<int, PlcDeviceType>> itemGroupKey = Instance.GetItemGroupKey;
        public static readonly Func<IGrouping<Pair<int, PlcDeviceType>, SymbolicBlock>, Triplet<int, PlcDeviceType, SymbolicBlock[]>> groupResult = Instance.CreateGroup;
        public static readonly Func<Triplet<int, PlcDeviceType, SymbolicBlock[]>, bool> groupFilter = Instance.IsRootGroup;
    }

    private sealed partial class FileCapture
    {
        public FormattedRecord file;
    }
}
