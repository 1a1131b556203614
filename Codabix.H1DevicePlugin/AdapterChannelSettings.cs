using Codabix;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.H1DevicePlugin;

/// <summary>
/// The settings of an H1 channel: the network adapter and driver the H1 transport runs on, the station's Ethernet address and the
/// TSAPs of the primary (read) and secondary (write) connection; without a write TSAP the primary connection also writes.
/// </summary>
internal sealed class AdapterChannelSettings : CodabixDeviceChannelSettings
{
    [CodabixEntity(DisplayName = "Driver Type", DefaultValue = H1DeviceChannelDriverType.Pcap, Description = "The driver of the network adapter.", Order = 10)]
    public H1DeviceChannelDriverType DriverType => GetValue(nameof(DriverType), H1DeviceChannelDriverType.Pcap);

    [CodabixEntity(DisplayName = "Network Adapter", DefaultValue = "", Description = "The name of the network adapter the station is reached on.", Order = 20)]
    public string Adapter => GetValue(nameof(Adapter), string.Empty);

    [CodabixEntity(DisplayName = "Station Address", DefaultValue = "08-00-06-01-00-01", Description = "The Ethernet (MAC) address of the H1 station.", Order = 30)]
    public string StationAddress => GetValue(nameof(StationAddress), "08-00-06-01-00-01");

    [CodabixEntity(DisplayName = "Read Local TSAP", DefaultValue = "FETCH", Description = "The local TSAP of the primary (read) connection.", Order = 40)]
    public string ReadLocalTsap => GetValue(nameof(ReadLocalTsap), "FETCH");

    [CodabixEntity(DisplayName = "Read Remote TSAP", DefaultValue = "FETCH", Description = "The remote TSAP of the primary (read) connection.", Order = 50)]
    public string ReadRemoteTsap => GetValue(nameof(ReadRemoteTsap), "FETCH");

    [CodabixEntity(DisplayName = "Write Local TSAP", DefaultValue = "WRITE", Description = "The local TSAP of the secondary (write) connection.", Order = 60)]
    public string WriteLocalTsap => GetValue(nameof(WriteLocalTsap), "WRITE");

    [CodabixEntity(DisplayName = "Write Remote TSAP", DefaultValue = "WRITE", Description = "The remote TSAP of the secondary (write) connection; empty: the primary connection writes.", Order = 70)]
    public string WriteRemoteTsap => GetValue(nameof(WriteRemoteTsap), "WRITE");

    [CodabixEntity(DisplayName = "Timeout", DefaultValue = 5000, Description = "The timeout of the connections in milliseconds.", Order = 80)]
    public int Timeout => GetValue(nameof(Timeout), 5000);
}
