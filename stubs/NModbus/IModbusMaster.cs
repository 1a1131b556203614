// Stand-in for NModbus (no package registry serves it): the master interface and exceptions ModbusLibNet uses.
namespace NModbus;

public interface IModbusMaster : IDisposable
{
    bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numCoils);

    bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numInputs);

    ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numRegisters);

    ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numRegisters);

    void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value);

    void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value);

    void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data);

    void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data);

    ushort[] ReadWriteMultipleRegisters(byte slaveAddress, ushort startReadAddress, ushort numRegistersToRead, ushort startWriteAddress, ushort[] writeData);
}

/// <summary>An exception response of the slave (function code | 0x80, exception code).</summary>
public class SlaveException : Exception
{
    public SlaveException(byte functionCode, byte slaveExceptionCode)
        : base($"Function code {functionCode}: the slave answered exception code {slaveExceptionCode}.")
    {
        this.FunctionCode = functionCode;
        this.SlaveExceptionCode = slaveExceptionCode;
    }

    public byte FunctionCode { get; }

    public byte SlaveExceptionCode { get; }
}

/// <summary>A request the master refuses to send.</summary>
public class InvalidModbusRequestException : Exception
{
    public InvalidModbusRequestException(byte exceptionCode, string message)
        : base(message)
    {
        this.ExceptionCode = exceptionCode;
    }

    public byte ExceptionCode { get; }
}

public class ModbusFactory
{
    public IModbusMaster CreateMaster(System.Net.Sockets.TcpClient client) => new Device.ModbusIpMaster(client.GetStream());

    public IModbusMaster CreateRtuMaster(Stream stream) => new Device.ModbusSerialMaster(stream);
}
