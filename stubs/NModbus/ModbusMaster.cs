// Stand-in for NModbus (no package registry serves it): a small Modbus master. It builds the request PDUs of the
// function codes ModbusLibNet calls, and its two transports frame them: TCP with the MBAP header, RTU with the CRC.
using System.Buffers.Binary;

namespace NModbus.Device;

public abstract class ModbusMaster : IModbusMaster
{
    private protected ModbusMaster(Stream stream)
    {
        this.Stream = stream;
    }

    protected Stream Stream { get; }

    public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numCoils) => this.ReadBits(slaveAddress, 1, startAddress, numCoils, 2000);

    public bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numInputs) => this.ReadBits(slaveAddress, 2, startAddress, numInputs, 2000);

    public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numRegisters) => this.ReadWords(slaveAddress, 3, startAddress, numRegisters);

    public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numRegisters) => this.ReadWords(slaveAddress, 4, startAddress, numRegisters);

    public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
        => this.Execute(slaveAddress, Pdu(5, coilAddress, (ushort)(value ? 0xFF00 : 0)));

    public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
        => this.Execute(slaveAddress, Pdu(6, registerAddress, value));

    public void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data)
    {
        Check(data.Length, 1, 1968);
        var packed = new byte[(data.Length + 7) / 8];
        for (int i = 0; i < data.Length; i++)
        {
            if (data[i])
                packed[i / 8] |= (byte)(1 << (i % 8));
        }

        this.Execute(slaveAddress, [.. Pdu(15, startAddress, (ushort)data.Length), (byte)packed.Length, .. packed]);
    }

    public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
    {
        Check(data.Length, 1, 123);
        this.Execute(slaveAddress, [.. Pdu(16, startAddress, (ushort)data.Length), (byte)(2 * data.Length), .. Words(data)]);
    }

    public ushort[] ReadWriteMultipleRegisters(byte slaveAddress, ushort startReadAddress, ushort numRegistersToRead, ushort startWriteAddress, ushort[] writeData)
    {
        Check(numRegistersToRead, 1, 125);
        Check(writeData.Length, 1, 121);
        var response = this.Execute(slaveAddress, [.. Pdu(23, startReadAddress, numRegistersToRead), .. Pdu(0, startWriteAddress, (ushort)writeData.Length)[1..], (byte)(2 * writeData.Length), .. Words(writeData)]);
        return ToWords(response, numRegistersToRead);
    }

    public void Dispose()
    {
        this.Stream.Dispose();
    }

    /// <summary>Sends the PDU to the slave and returns the response PDU (function code first).</summary>
    protected abstract byte[] Transact(byte slaveAddress, byte[] pdu);

    /// <summary>Reads exactly count bytes.</summary>
    protected byte[] ReadExactly(int count)
    {
        var buffer = new byte[count];
        this.Stream.ReadExactly(buffer);
        return buffer;
    }

    private bool[] ReadBits(byte slaveAddress, byte functionCode, ushort startAddress, ushort count, int max)
    {
        Check(count, 1, max);
        var response = this.Execute(slaveAddress, Pdu(functionCode, startAddress, count));
        var bits = new bool[count];
        for (int i = 0; i < count; i++)
            bits[i] = (response[2 + i / 8] & (1 << (i % 8))) != 0;

        return bits;
    }

    private ushort[] ReadWords(byte slaveAddress, byte functionCode, ushort startAddress, ushort count)
    {
        Check(count, 1, 125);
        return ToWords(this.Execute(slaveAddress, Pdu(functionCode, startAddress, count)), count);
    }

    private byte[] Execute(byte slaveAddress, byte[] pdu)
    {
        var response = this.Transact(slaveAddress, pdu);
        if (response[0] == (pdu[0] | 0x80))
            throw new SlaveException(pdu[0], response[1]);

        if (response[0] != pdu[0])
            throw new IOException($"The response's function code {response[0]} does not match the request's {pdu[0]}.");

        return response;
    }

    private static void Check(int count, int min, int max)
    {
        if (count < min || count > max)
            throw new ArgumentOutOfRangeException(nameof(count), $"The count must be from {min} to {max}.");
    }

    private static byte[] Pdu(byte functionCode, ushort address, ushort value)
    {
        var pdu = new byte[5];
        pdu[0] = functionCode;
        BinaryPrimitives.WriteUInt16BigEndian(pdu.AsSpan(1), address);
        BinaryPrimitives.WriteUInt16BigEndian(pdu.AsSpan(3), value);
        return pdu;
    }

    private static byte[] Words(ushort[] data)
    {
        var bytes = new byte[2 * data.Length];
        for (int i = 0; i < data.Length; i++)
            BinaryPrimitives.WriteUInt16BigEndian(bytes.AsSpan(2 * i), data[i]);

        return bytes;
    }

    private static ushort[] ToWords(byte[] response, int count)
    {
        var words = new ushort[count];
        for (int i = 0; i < count; i++)
            words[i] = BinaryPrimitives.ReadUInt16BigEndian(response.AsSpan(2 + 2 * i));

        return words;
    }

    /// <summary>The length of a response PDU after its first two bytes (function code and byte count or first byte).</summary>
    protected static int RemainingLength(byte[] head)
    {
        if ((head[0] & 0x80) != 0)
            return 0;

        // reads: byte count follows; writes: echo of address and value/quantity
        return head[0] is 1 or 2 or 3 or 4 or 23 ? head[1] : 3;
    }
}

/// <summary>Modbus TCP: MBAP header (transaction id, protocol 0, length, unit id) before the PDU.</summary>
public class ModbusIpMaster : ModbusMaster
{
    private ushort transactionId;

    internal ModbusIpMaster(Stream stream)
        : base(stream)
    {
    }

    protected override byte[] Transact(byte slaveAddress, byte[] pdu)
    {
        var id = ++this.transactionId;
        var frame = new byte[7 + pdu.Length];
        BinaryPrimitives.WriteUInt16BigEndian(frame, id);
        BinaryPrimitives.WriteUInt16BigEndian(frame.AsSpan(4), (ushort)(pdu.Length + 1));
        frame[6] = slaveAddress;
        pdu.CopyTo(frame, 7);
        this.Stream.Write(frame);

        while (true)
        {
            var header = this.ReadExactly(7);
            var response = this.ReadExactly(BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(4)) - 1);
            // an answer to an earlier, timed-out request is skipped
            if (BinaryPrimitives.ReadUInt16BigEndian(header) == id)
                return response;
        }
    }
}

/// <summary>Modbus RTU: slave address before the PDU, CRC-16 (0xA001, low byte first) after it.</summary>
public class ModbusSerialMaster : ModbusMaster
{
    internal ModbusSerialMaster(Stream stream)
        : base(stream)
    {
    }

    protected override byte[] Transact(byte slaveAddress, byte[] pdu)
    {
        byte[] frame = [slaveAddress, .. pdu, 0, 0];
        BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(frame.Length - 2), Crc(frame.AsSpan(0, frame.Length - 2)));
        this.Stream.Write(frame);
        this.Stream.Flush();

        var head = this.ReadExactly(3);
        byte[] response = [.. head, .. this.ReadExactly(RemainingLength(head[1..]) + 2)];
        if (BinaryPrimitives.ReadUInt16LittleEndian(response.AsSpan(response.Length - 2)) != Crc(response.AsSpan(0, response.Length - 2)))
            throw new IOException("The response's CRC is wrong.");

        if (response[0] != slaveAddress)
            throw new IOException($"The response came from slave {response[0]}, not {slaveAddress}.");

        return response[1..^2];
    }

    public static ushort Crc(ReadOnlySpan<byte> data)
    {
        ushort crc = 0xFFFF;
        foreach (var b in data)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
                crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1);
        }

        return crc;
    }
}
