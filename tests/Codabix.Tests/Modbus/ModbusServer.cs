using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;

namespace Codabix.Tests.Modbus;

/// <summary>
/// A small Modbus slave for the tests: 1000 coils, discrete inputs, holding and input registers, answering
/// function codes 1-6, 15, 16 and 23 (exception 1 for others, 2 for an address past the end). Modbus TCP on
/// 127.0.0.1 (Start), or RTU frames on a stream (ServeRtu).
/// </summary>
public sealed class ModbusServer : IDisposable
{
    public readonly bool[] Coils = new bool[1000], Inputs = new bool[1000];
    public readonly ushort[] Holding = new ushort[1000], InputRegisters = new ushort[1000];
    public readonly List<byte> FunctionCodes = new();
    private readonly TcpListener listener = new(IPAddress.Loopback, 0);

    public int Port => ((IPEndPoint)this.listener.LocalEndpoint).Port;

    public void Start()
    {
        this.listener.Start();
        _ = Task.Run(async () =>
        {
            using var client = await this.listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var header = new byte[7];
            while (await ReadAsync(stream, header))
            {
                var pdu = new byte[BinaryPrimitives.ReadUInt16BigEndian(header.AsSpan(4)) - 1];
                await ReadAsync(stream, pdu);
                var response = this.Answer(pdu);
                BinaryPrimitives.WriteUInt16BigEndian(header.AsSpan(4), (ushort)(response.Length + 1));
                await stream.WriteAsync(header.Concat(response).ToArray());
            }
        });
    }

    public void ServeRtu(Stream stream) => Task.Run(() =>
    {
        var frame = new List<byte>();
        var buffer = new byte[256];
        while (stream.Read(buffer) is int read and > 0)
        {
            frame.AddRange(buffer.Take(read));
            // a request frame is complete when its CRC checks
            if (frame.Count < 4 || NModbus.Device.ModbusSerialMaster.Crc(frame.ToArray()) != 0)
                continue;

            byte[] response = [frame[0], .. this.Answer(frame.Skip(1).SkipLast(2).ToArray()), 0, 0];
            BinaryPrimitives.WriteUInt16LittleEndian(response.AsSpan(response.Length - 2), NModbus.Device.ModbusSerialMaster.Crc(response.AsSpan(0, response.Length - 2)));
            stream.Write(response);
            frame.Clear();
        }
    });

    private byte[] Answer(byte[] pdu)
    {
        lock (this.FunctionCodes)
            this.FunctionCodes.Add(pdu[0]);

        int Word(int offset) => BinaryPrimitives.ReadUInt16BigEndian(pdu.AsSpan(offset));
        int address = Word(1), count = Word(3);
        if (pdu[0] is 5 or 6)
            count = 1;

        if (pdu[0] is not (1 or 2 or 3 or 4 or 5 or 6 or 15 or 16 or 23))
            return [(byte)(pdu[0] | 0x80), 1];

        if (address + count > 1000 || (pdu[0] == 23 && Word(5) + Word(7) > 1000))
            return [(byte)(pdu[0] | 0x80), 2];

        switch (pdu[0])
        {
            case 1 or 2:
                var bits = pdu[0] == 1 ? this.Coils : this.Inputs;
                var packed = new byte[(count + 7) / 8];
                for (int i = 0; i < count; i++)
                    packed[i / 8] |= (byte)(bits[address + i] ? 1 << (i % 8) : 0);
                return [pdu[0], (byte)packed.Length, .. packed];
            case 3 or 4:
                return Registers(pdu[0], pdu[0] == 3 ? this.Holding : this.InputRegisters, address, count);
            case 5:
                this.Coils[address] = Word(3) == 0xFF00;
                return pdu;
            case 6:
                this.Holding[address] = (ushort)Word(3);
                return pdu;
            case 15:
                for (int i = 0; i < count; i++)
                    this.Coils[address + i] = (pdu[6 + i / 8] & (1 << (i % 8))) != 0;
                return pdu[..5];
            case 16:
                for (int i = 0; i < count; i++)
                    this.Holding[address + i] = (ushort)Word(6 + 2 * i);
                return pdu[..5];
            default:
                for (int i = 0; i < Word(7); i++)
                    this.Holding[Word(5) + i] = (ushort)Word(10 + 2 * i);
                return Registers(23, this.Holding, address, count);
        }
    }

    private static byte[] Registers(byte functionCode, ushort[] registers, int address, int count)
    {
        var response = new byte[2 + 2 * count];
        response[0] = functionCode;
        response[1] = (byte)(2 * count);
        for (int i = 0; i < count; i++)
            BinaryPrimitives.WriteUInt16BigEndian(response.AsSpan(2 + 2 * i), registers[address + i]);
        return response;
    }

    private static async Task<bool> ReadAsync(Stream stream, byte[] buffer)
    {
        try
        {
            await stream.ReadExactlyAsync(buffer);
            return true;
        }
        catch (EndOfStreamException)
        {
            return false;
        }
    }

    public void Dispose() => this.listener.Stop();
}
