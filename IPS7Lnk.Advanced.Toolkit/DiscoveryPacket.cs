/*
 * Holds one station's network identity (IP address, subnet mask, gateway, MAC address and station
 * info) on top of a named record carrying id and name. It also exposes several fixed byte tables
 * and two sizes as shared static fields.
 */
using System.Net;
using System.Net.NetworkInformation;

internal sealed partial class DiscoveryPacket : NamedRecordBase
{
	/// <summary>
	/// Passes id and name to the base with 0 as its third argument; the five network values are
	/// stored as given, with no null checks.
	/// </summary>
	public DiscoveryPacket(int id, string name, IPAddress address, IPAddress subnetMask, IPAddress gateway, PhysicalAddress macAddress, StationInfo station) : base(id, name, 0)
	{
		this.address = address;
		this.subnetMask = subnetMask;
		this.gateway = gateway;
		this.macAddress = macAddress;
		this.station = station;
	}

	private IPAddress address;

	private PhysicalAddress macAddress;

	private StationInfo station;

	private IPAddress gateway;

	private IPAddress subnetMask;

	public static readonly byte[] frameHeaderA = new byte[]
	{
		224,
		15,
		0,
		0,
		224,
		15,
		0,
		0
	};

	public static readonly int frameLength = 20;

	public static readonly byte[] versionBytes = new byte[]
	{
		3,
		82,
		20,
		0
	};

	public static readonly byte[] frameHeaderB = new byte[]
	{
		162,
		15,
		0,
		0,
		162,
		15,
		0,
		0
	};

	public static readonly int frameSizeB = 19;

	public static readonly byte[] frameHeaderC = new byte[]
	{
		227,
		15,
		0,
		0,
		227,
		15,
		0,
		0
	};

	public static readonly byte[] frameHeaderD = new byte[]
	{
		229,
		15,
		0,
		0,
		229,
		15,
		0,
		0
	};

	public static readonly byte[] frameHeaderE = new byte[]
	{
		234,
		15,
		0,
		0,
		234,
		15,
		0,
		0
	};

	public static readonly byte[] frameHeaderF = new byte[]
	{
		237,
		15,
		0,
		0,
		237,
		15,
		0,
		0
	};

	public static readonly byte[] frameHeaderG = new byte[]
	{
		232,
		15,
		0,
		0,
		232,
		15,
		0,
		0
	};
}
