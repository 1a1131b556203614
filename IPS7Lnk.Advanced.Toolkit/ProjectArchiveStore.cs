/*
 * Presents an archive as a directory of numbered sub-stores, backed by an index file and a
 * reference table. A numeric directory name either reuses a cached SingleFileProjectStore or
 * builds one from a matching index row and reference entry; any other name goes to the base.
 * LoadCore reloads the base, gathers the items of every single-file sub-store, and copies index
 * values into the matching reference entries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed partial class ProjectArchiveStore : ProjectStoreDirectoryBase
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private Dictionary<int, SingleFileProjectStore> directories;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private DataTableStoreFile indexFile;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ReferenceTable referenceTable;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private List<ItemRecord> items;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private BlockReadOnlyList itemsView;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private List<NullEntry> entries;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ReadOnlyEntryList entriesView;

	public ProjectArchiveStore(Step7ProjectStore store, PlcProjectFormat format)
		: base(store, ResourceStrings.Get(-1055695080), format)
	{
		indexFile = new DataTableStoreFile(this, format);
		referenceTable = new ReferenceTable(this, format);
		directories = new Dictionary<int, SingleFileProjectStore>();
		items = new List<ItemRecord>();
		itemsView = new BlockReadOnlyList(items);
		entries = new List<NullEntry>();
		entriesView = new ReadOnlyEntryList(entries);
	}

	protected override PlcProjectStoreDirectory GetStoreDirectory(string name)
	{
		int result = 0;
		// Example for name "12": a store already cached under key 12 is returned; otherwise the
		// first row whose key is 12 and that has a matching reference entry creates a store, which
		// is cached under 12. With no such row, the base lookup runs.
		if (int.TryParse(name, out result))
		{
			if (directories.ContainsKey(result))
			{
				return directories[result];
			}
			foreach (IndexPair item in indexFile.GetRows())
			{
				EntryMatcher matcher = new EntryMatcher();
				matcher.candidate = item;
				// EntryMatcher carries the current row into the MatchesDirectory predicate, so
				// FirstOrDefault can test reference entries against that row.
				NullEntry entry = referenceTable.GetEntries().FirstOrDefault(matcher.MatchesDirectory);
				if (matcher.candidate.GetKey() == result && entry != null)
				{
					SingleFileProjectStore directory = new SingleFileProjectStore(this, name, Format, entry);
					directories.Add(result, directory);
					return directory;
				}
			}
		}
		return base.GetStoreDirectory(name);
	}

	protected override PlcProjectStoreFile GetStoreFile(string name)
	{
		if (name.Equals(indexFile.Name, StringComparison.OrdinalIgnoreCase))
		{
			return indexFile;
		}
		if (name.Equals(referenceTable.Name, StringComparison.OrdinalIgnoreCase))
		{
			return referenceTable;
		}
		return base.GetStoreFile(name);
	}

	protected override void LoadCore()
	{
		// Both lists are cleared first, so a repeated load replaces earlier content instead of
		// appending to it.
		items.Clear();
		entries.Clear();
		base.LoadCore();
		// The selector and combiner delegates are created once and cached in ChildFileSelector's
		// static fields. SelectMany flattens the records of each single-file sub-store into one
		// array.
		ItemRecord[] collection = GetDirectories().OfType<SingleFileProjectStore>().SelectMany<SingleFileProjectStore, ItemRecord, ItemRecord>(ChildFileSelector.childrenSelector ?? (ChildFileSelector.childrenSelector = ChildFileSelector.Instance.SelectChildren), ChildFileSelector.combiner ?? (ChildFileSelector.combiner = ChildFileSelector.Instance.Combine)).ToArray();
		items.AddRange(collection);
		entries.AddRange(referenceTable.GetEntries());
		foreach (IndexPair item in indexFile.GetRows())
		{
			EntryLookup lookup = new EntryLookup();
			lookup.current = item;
			NullEntry entry = entries.FirstOrDefault(lookup.MatchesFile);
			if (entry != null)
			{
				// Rows with no matching entry are skipped; where several entries match, only the
				// first receives the row's value.
				entry.SetValue(lookup.current.GetValue());
			}
		}
	}

	private sealed partial class EntryLookup
	{
		public IndexPair current;
	}

	[Serializable]
	private sealed partial class ChildFileSelector
	{
		public static Func<SingleFileProjectStore, IEnumerable<ItemRecord>> childrenSelector;

		public static Func<SingleFileProjectStore, ItemRecord, ItemRecord> combiner;

		public static readonly ChildFileSelector Instance = new ChildFileSelector();
	}

	private sealed partial class EntryMatcher
	{
		public IndexPair candidate;
	}
}
