/*
 * Device configuration that binds an FTP connection to an address and credentials.
 */
using System;
using Lorvirix;

internal sealed partial class EndpointBinding : DeviceConfig
{
    private readonly FtpConnection connection;
    private readonly Uri address;
    private readonly Credentials credentials;

    public EndpointBinding(FtpConnection connection, Uri address, Credentials credentials)
    {
        // The connection and the address must be non-null. The credentials may be null.
        Guard.DenyNull(connection, TextLookup.yg(-715688330));
        Guard.DenyNull(address, TextLookup.yg(-715688352));
        this.connection = connection;
        this.address = address;
        this.credentials = credentials;
    }
}
