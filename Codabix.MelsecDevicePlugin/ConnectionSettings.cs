internal sealed partial class ConnectionSettings
{
    /// <summary>
    /// The defaults are CommandMessage 0, Timeout 0xFF (255) and 5000 ms for the connect, read and
    /// write timeouts. These are the same values as the default parameters of MelsecQjSession's
    /// constructor.
    /// </summary>
    public ConnectionSettings(string iPAddress, int port, PlcOptions commandType)
    {
        IpAddress = iPAddress;
        Port = port;
        CommandType = commandType;
        CommandMessage = 0x00;
        Timeout = 0xFF;
        ConnectTimeoutMilliseconds = 5000;
        ReadTimeoutMilliseconds = 5000;
        WriteTimeoutMilliseconds = 5000;
    }

    public string IpAddress { get; set; }

    public int Port { get; set; }

    public PlcOptions CommandType { get; set; }

    public int CommandMessage { get; set; }

    public int Timeout { get; set; }

    public int ConnectTimeoutMilliseconds { get; set; }

    public int ReadTimeoutMilliseconds { get; set; }

    public int WriteTimeoutMilliseconds { get; set; }
}
