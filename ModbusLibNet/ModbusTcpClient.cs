using System;
using System.Net.Sockets;

using NModbus;

namespace ModbusLibNet;

/// <summary>
///     A Modbus TCP client: <see cref="Connect"/> opens the connection to the device.
/// </summary>
public class ModbusTcpClient : ModbusClient
{
    private TcpClient client;

    private IModbusMaster master;

    public ModbusTcpClient(string host, int port = 502, int unitId = 0, Endianness byteOrder = Endianness.LittleEndian, Endianness wordOrder = Endianness.LittleEndian, Endianness dwordOrder = Endianness.LittleEndian)
        : base(unitId, byteOrder, wordOrder, dwordOrder)
    {
        this.Host = host;
        this.Port = port;
    }

    public string Host { get; }

    public int Port { get; }

    private protected override IModbusMaster Master => this.master ?? throw new InvalidOperationException("The client is not connected.");

    public override void Connect()
    {
        var client = new TcpClient { ReceiveTimeout = this.ReceiveTimeout, SendTimeout = this.TransmitTimeout };
        try
        {
            if (!client.ConnectAsync(this.Host, this.Port).Wait(this.ConnectTimeout))
                throw new TimeoutException($"Connecting to {this.Host}:{this.Port} timed out.");
        }
        catch
        {
            client.Dispose();
            throw;
        }

        this.master?.Dispose();
        this.client = client;
        this.master = new ModbusFactory().CreateMaster(client);
    }

    protected override void Dispose(bool disposing)
    {
        if (this.master is not null)
            base.Dispose(disposing);

        this.client?.Dispose();
    }
}
