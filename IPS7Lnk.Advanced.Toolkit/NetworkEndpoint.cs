/*
 * Holds an IP address, a port and a count; a new instance starts with IPAddress.Any, port 0 and
 * count 2.
 */
using System.Net;

internal sealed class NetworkEndpoint
{
	public NetworkEndpoint()
	{
		this.address = IPAddress.Any;
		this.port = 0;
		this.count = 2;
	}

	public static readonly string DefaultLabel = "ConfigName";

	private IPAddress address;

	private int port;

	private int count;

	public override string ToString()
	{
		return null;
	}
}
