/*
 * Groups project entries and listens to each of them. The public constructors chain to the
 * internal one, which supplies the default license kind and a null assembly where none is given.
 * That constructor copies the entries, wraps them read-only and subscribes change and reset
 * handlers on each. It ends by creating the lock object and license info and calling Update.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

[Preserve]
internal sealed partial class ObservableGroup
{
	static ObservableGroup()
	{
		// Empty is built once, in the static constructor, as a group with no entries.
		ObservableGroup.Empty = new ObservableGroup(new ProjectEntryBase[0]);
	}

	public ObservableGroup(params ProjectEntryBase[] entries) : this(LicenseKind.Default, entries)
	{
	}

	public ObservableGroup(Assembly assembly, params ProjectEntryBase[] entries) : this(LicenseKind.Default, assembly, entries)
	{
	}

	internal ObservableGroup(LicenseKind licenseKind, params ProjectEntryBase[] entries) : this(licenseKind, null, entries)
	{
	}

	internal ObservableGroup(LicenseKind licenseKind, Assembly assembly, params ProjectEntryBase[] entries)
	{
		Guard.ArgumentNotNull(entries, "bitInformationCollections", true);
		this.licenseKind = licenseKind;
		// assemblyInfo stays null when no assembly is given.
		if (assembly != null)
		{
			this.assemblyInfo = new AssemblyInfo(assembly);
		}
		// The list constructor copies the array, so later changes to the caller's array do not
		// reach the group; the read-only wrapper is built over this copy.
		this.entries = new List<ProjectEntryBase>(entries);
		this.readOnlyEntries = new ReadOnlyItemCollection(this.entries);
		// Every entry gets both handlers before Update runs.
		for (int i = 0; i < this.entries.Count; i++)
		{
			ProjectEntryBase entry = this.entries[i];
			entry.AddChangedHandler(new EventHandler(this.OnEntryChanged));
			entry.AddResetHandler(new EventHandler(this.OnEntryReset));
		}
		this.syncRoot = new object();
		// licenseInfo receives GetInstance as a delegate rather than the instance; Update comes
		// last, so it runs after every field has been set.
		this.licenseInfo = new LicenseInfo(new Func<ObservableGroup>(this.GetInstance));
		this.Update();
	}

	public static readonly ObservableGroup Empty;

	private readonly List<ProjectEntryBase> entries;

	private readonly AssemblyInfo assemblyInfo;

	private readonly object syncRoot;

	private readonly LicenseKind licenseKind;

	private ProjectEntryBase current;

	private ISynchronizeInvoke synchronizingObject;

	private EventHandler entryChanged;

	private EventHandler entryReset;

	private readonly ReadOnlyItemCollection readOnlyEntries;

	private readonly LicenseInfo licenseInfo;

	[Serializable]
	private sealed class SharedHolder
	{
		public static readonly ObservableGroup.SharedHolder Instance = new ObservableGroup.SharedHolder();

		public static ExceptionFactory cache;
	}

	private sealed class EventClosureA
	{
		public ObservableGroup owner;

		public EventHandler handler;

		public EventArgs args;
	}

	private sealed class EventClosureB
	{
		public EventHandler handler;

		public ObservableGroup owner;

		public EventArgs args;
	}
}
