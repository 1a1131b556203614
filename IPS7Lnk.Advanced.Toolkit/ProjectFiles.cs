/*
 * A store directory that serves three files by name (a controller tag table, a second tag table
 * and a block table) and gathers named entries and version numbers on load. Loading clears both
 * lists, runs the base load, collects entries from the controller tags and then from the other
 * tags, hands the combined list to the stub store and reads versions back from it. Read-only
 * wrappers over the same lists expose each reload's results.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using IPS7Lnk.Advanced;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed partial class ProjectFiles : ProjectStoreDirectoryBase
{
	public ProjectFiles(Step7ProjectStore store, PlcProjectFormat format) : base(store, "Lnk7CommSettings.xml", format)
	{
		this.controllerTags = new TagTableLoader(this, "Controller.xml", format);
		this.tags = new TagTableLoader(this, format);
		this.blocks = new BlockTableLoader(this, format);
		this.stubStore = new StubProjectStore(this, format);
		this.entries = new List<NamedValueBase>();
		this.readOnlyEntries = new ReadOnlyEntryCollection(this.entries);
		this.versions = new List<VersionNumbers>();
		this.readOnlyVersions = new ItemReadOnlyList(this.versions);
	}

	protected override PlcProjectStoreFile GetStoreFile(string name)
	{
		// Checked in the order controllerTags, tags, blocks, using case-insensitive ordinal
		// comparison; the first match wins, and any other name goes to the base.
		if (name.Equals(this.controllerTags.Name, StringComparison.OrdinalIgnoreCase))
		{
			return this.controllerTags;
		}
		if (name.Equals(this.tags.Name, StringComparison.OrdinalIgnoreCase))
		{
			return this.tags;
		}
		if (name.Equals(this.blocks.Name, StringComparison.OrdinalIgnoreCase))
		{
			return this.blocks;
		}
		return base.GetStoreFile(name);
	}

	protected override void LoadCore()
	{
		// Clearing first keeps a reload from appending to the previous results.
		this.entries.Clear();
		this.versions.Clear();
		base.LoadCore();
		// Controller entries come first in the list; all entries are gathered before SetEntries,
		// and versions are read only after it.
		this.entries.AddRange(this.controllerTags.GetEntries());
		this.entries.AddRange(this.tags.GetEntries());
		this.stubStore.SetEntries(this.entries);
		this.versions.AddRange(this.stubStore.GetVersions());
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private TagTableLoader controllerTags;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private List<VersionNumbers> versions;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ItemReadOnlyList readOnlyVersions;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private StubProjectStore stubStore;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private List<NamedValueBase> entries;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ReadOnlyEntryCollection readOnlyEntries;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private TagTableLoader tags;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private BlockTableLoader blocks;
}
