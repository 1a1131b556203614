using System;
using System.IO.Ports;

using NModbus;

namespace ModbusLibNet;

/// <summary>
///     A Modbus RTU client on a serial port: <see cref="Connect"/> opens the port.
/// </summary>
public class ModbusRtuClient : ModbusClient
{
    private SerialPort port;

    private IModbusMaster master;

    public ModbusRtuClient(string portName, int baudRate = 9600, Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One, Handshake handshake = Handshake.None, int unitId = 0, Endianness byteOrder = Endianness.LittleEndian, Endianness wordOrder = Endianness.LittleEndian, Endianness dwordOrder = Endianness.LittleEndian)
        : base(unitId, byteOrder, wordOrder, dwordOrder)
    {
        this.PortName = portName;
        this.BaudRate = baudRate;
        this.Parity = parity;
        this.DataBits = dataBits;
        this.StopBits = stopBits;
        this.Handshake = handshake;
    }

    public string PortName { get; }

    public int BaudRate { get; }

    public Parity Parity { get; }

    public int DataBits { get; }

    public StopBits StopBits { get; }

    public Handshake Handshake { get; }

    private protected override IModbusMaster Master => this.master ?? throw new InvalidOperationException("The client is not connected.");

    public override void Connect()
    {
        var port = new SerialPort(this.PortName, this.BaudRate, this.Parity, this.DataBits, this.StopBits)
        {
            Handshake = this.Handshake,
            ReadTimeout = this.ReceiveTimeout,
            WriteTimeout = this.TransmitTimeout,
        };
        port.Open();

        this.master?.Dispose();
        this.port = port;
        this.master = new ModbusFactory().CreateRtuMaster(port.BaseStream);
    }

    protected override void Dispose(bool disposing)
    {
        if (this.master is not null)
            base.Dispose(disposing);

        this.port?.Dispose();
    }
}
