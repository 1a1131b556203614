/*
 * Immutable license type made of an id, a name and a description. A null name or description is
 * stored as an empty string, so Equals and GetHashCode never meet null. Two instances are equal
 * when GetId, the name and the description all match, using ordinal string comparison; the hash
 * XORs all three. Default uses id 0, and ToString returns only the name.
 */
using System;
using System.Diagnostics;
using IPS7Lnk.Advanced;

[Preserve]
internal sealed partial class LicenseKind : ILicenseType
{
	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly int id;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly string name;

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	private readonly string description;

	public LicenseKind(int id, string name, string description)
	{
		this.id = id;
		this.name = (name ?? string.Empty);
		this.description = (description ?? string.Empty);
	}

	[DebuggerBrowsable(DebuggerBrowsableState.Never)]
	public static readonly LicenseKind Default = new LicenseKind(0, ResourceStrings.Get(-1055697242), ResourceStrings.Get(-1055697223));

	public string Name => name;

	public string Description => description;

	public override bool Equals(object obj)
	{
		LicenseKind other = obj as LicenseKind;
		if (other != null)
		{
			return GetId().Equals(other.GetId()) && string.Equals(Name, other.Name, StringComparison.Ordinal) && string.Equals(Description, other.Description, StringComparison.Ordinal);
		}
		return false;
	}

	public override int GetHashCode()
	{
		return GetId() ^ Name.GetHashCode() ^ Description.GetHashCode();
	}

	public override string ToString()
	{
		return Name;
	}
}
