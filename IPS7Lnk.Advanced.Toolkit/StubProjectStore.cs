/*
 * A Siemens store file with a fixed, resource-defined name that keeps a version list behind a
 * read-only view. Its LoadCore does nothing, so loading leaves the version list as it was. The two
 * static marker strings are built from three-byte ASCII sequences when the type is initialized,
 * and Empty is simply string.Empty.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using IPS7Lnk.Advanced.ProjectModel;

internal sealed partial class StubProjectStore : SiemensStoreFileBase
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private List<VersionNumbers> versions;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private ItemReadOnlyList versionsView;

	public StubProjectStore(ProjectFiles owningFiles, PlcProjectFormat format)
		: base(owningFiles, ResourceStrings.Get(-1055694535), format)
	{
		versions = new List<VersionNumbers>();
		versionsView = new ItemReadOnlyList(versions);
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public static readonly string Empty = string.Empty;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static readonly string startMarker = Encoding.ASCII.GetString(new byte[] { 1, 96, 17 });

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private static readonly string endMarker = Encoding.ASCII.GetString(new byte[] { 4, 32, 17 });

	protected override void LoadCore()
	{
	}
}
