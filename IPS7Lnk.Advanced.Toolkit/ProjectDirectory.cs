/*
 * A store directory named "Descriptions" that owns two child store directories and two block
 * lists. Lookup by name checks its own two children first, ignoring case, and then falls back to
 * the base. Loading clears both lists, runs the base load and refills them from the store entry's
 * blocks and data blocks. The read-only lists wrap the same List objects, so they reflect each
 * reload.
 */
using System;
using System.Collections.Generic;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed partial class ProjectDirectory : ProjectStoreDirectoryBase
{
	public ProjectDirectory(Step7ProjectStore store, PlcProjectFormat format) : base(store, "Descriptions", format)
	{
		this.storeEntry = new StoreDirectoryEntry(this, format);
		this.directoryStore = new DirectoryProjectStore(this, format);
		this.blocks = new List<CallableBlock>();
		this.readOnlyBlocks = new NodeReadOnlyList(this.blocks);
		this.dataBlocks = new List<ProgramDataBlock>();
		this.readOnlyDataBlocks = new FolderReadOnlyList(this.dataBlocks);
	}

	protected override PlcProjectStoreDirectory GetStoreDirectory(string name)
	{
		// Comparison is ordinal and ignores case; if both children share a name, storeEntry wins.
		if (name.Equals(this.storeEntry.Name, StringComparison.OrdinalIgnoreCase))
		{
			return this.storeEntry;
		}
		if (name.Equals(this.directoryStore.Name, StringComparison.OrdinalIgnoreCase))
		{
			return this.directoryStore;
		}
		return base.GetStoreDirectory(name);
	}

	protected override void LoadCore()
	{
		// Clearing first keeps a reload from duplicating items; the refill comes after
		// base.LoadCore.
		this.blocks.Clear();
		this.dataBlocks.Clear();
		base.LoadCore();
		this.blocks.AddRange(this.storeEntry.GetBlocks());
		this.dataBlocks.AddRange(this.storeEntry.GetDataBlocks());
	}

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private List<CallableBlock> blocks;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private NodeReadOnlyList readOnlyBlocks;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private List<ProgramDataBlock> dataBlocks;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private FolderReadOnlyList readOnlyDataBlocks;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private StoreDirectoryEntry storeEntry;

	[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
	private DirectoryProjectStore directoryStore;
}
