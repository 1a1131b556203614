using System.Diagnostics;
using ModbusLibNet;

namespace Codabix.Tests.Modbus;

/// <summary>A test that needs socat on the PATH (.ci/run installs it); skipped without it.</summary>
public sealed class SocatFactAttribute : FactAttribute
{
    public static readonly string? Socat = System.Environment.GetEnvironmentVariable("PATH")!.Split(':').Select(dir => Path.Combine(dir, "socat")).FirstOrDefault(File.Exists);

    public SocatFactAttribute()
    {
        if (Socat == null)
            this.Skip = "socat is not installed.";
    }
}

public class ModbusClientTests : IDisposable
{
    private readonly ModbusServer server = new();
    private readonly ModbusTcpClient client;

    public ModbusClientTests()
    {
        this.server.Start();
        this.client = new ModbusTcpClient("127.0.0.1", this.server.Port, unitId: 1);
        this.client.Connect();
    }

    public void Dispose()
    {
        this.client.Dispose();
        this.server.Dispose();
    }

    [Fact]
    public void FloatInHoldingRegisters_ByAddressString_BigEndianWords()
    {
        this.client.Write("unit=1,start=100,obj=hreg,len=1,fmt=float,wosn=big", 1.5f);

        Assert.Equal(new ushort[] { 0x3FC0, 0x0000 }, this.server.Holding[100..102]);
        Assert.Equal(1.5f, this.client.Read("unit=1,start=100,obj=hreg,fmt=float,wosn=big"));
        // the client's default word order (little endian) reads the words the other way round
        Assert.NotEqual(1.5f, this.client.Read("unit=1,start=100,obj=hreg,fmt=float"));
    }

    [Fact]
    public void Coil_WrittenOnce_AndReadBack()
    {
        this.client.Write("unit=1,start=7,obj=coil", true);

        Assert.True(this.server.Coils[7]);
        Assert.Equal(new byte[] { 5 }, this.server.FunctionCodes);
        Assert.Equal(true, this.client.Read("unit=1,start=7,obj=coil"));
        Assert.Equal(new[] { false, true, false }, this.client.ReadCoils(6, 3));
    }

    [Fact]
    public void DiscreteInputsAndInputRegisters_TheDeviceHolds()
    {
        this.server.Inputs[3] = this.server.Inputs[5] = true;
        this.server.InputRegisters[10] = 0x1234;
        this.server.InputRegisters[11] = 0xFFFF;

        Assert.Equal(new[] { true, false, true }, this.client.ReadDiscreteInputs(3, 3));
        Assert.Equal(new[] { true, false, true }, (bool[])this.client.Read("start=3,obj=di,len=3"));
        Assert.Equal(new ushort[] { 0x1234, 0xFFFF }, this.client.ReadInputRegisters(10, 2));
        Assert.Equal((short)-1, this.client.Read("start=11,obj=ireg,fmt=short"));
        Assert.Throws<InvalidOperationException>(() => this.client.Write("start=11,obj=ireg", (ushort)1));
    }

    [Fact]
    public void TypedWrites_ReachTheRegistersAndCoils()
    {
        this.client.WriteSingleRegister(20, 0xABCD);
        this.client.WriteMultipleRegisters(21, new ushort[] { 1, 2 });
        this.client.WriteMultipleCoils(30, new[] { true, false, true, true, false, false, false, false, true });

        Assert.Equal(new ushort[] { 0xABCD, 1, 2 }, this.server.Holding[20..23]);
        Assert.Equal(new[] { true, false, true, true, false, false, false, false, true }, this.server.Coils[30..39]);
        Assert.Equal(new ushort[] { 0xABCD, 1 }, this.client.ReadWriteMultipleRegisters(1, 20, 2, 40, new ushort[] { 9 }));
        Assert.Equal(9, this.server.Holding[40]);
    }

    [Fact]
    public void Mistakes_AnAddressThatDoesNotParse_AndAnIllegalAddress()
    {
        Assert.Throws<ArgumentException>(() => this.client.Read("register 100"));

        var exception = Assert.Throws<SlaveException>(() => this.client.ReadHoldingRegisters(999, 2));
        Assert.Equal(2, exception.SlaveExceptionCode);
        // an exception response still shows a working connection
        this.client.CheckConnection();
        Assert.Equal(new byte[] { 3, 3 }, this.server.FunctionCodes);
    }

    [SocatFact]
    public void Rtu_OverAPtyPair()
    {
        var dir = Directory.CreateTempSubdirectory().FullName;
        using var pair = Process.Start(SocatFactAttribute.Socat!, $"pty,raw,echo=0,link={dir}/master pty,raw,echo=0,link={dir}/slave");
        try
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!(File.Exists($"{dir}/master") && File.Exists($"{dir}/slave")) && DateTime.UtcNow < deadline)
                Thread.Sleep(20);

            using var slave = new FileStream($"{dir}/slave", FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1, false);
            this.server.ServeRtu(slave);
            using var rtu = new ModbusRtuClient($"{dir}/master", 19200, unitId: 1);
            rtu.Connect();

            rtu.Write("start=5,obj=hreg,fmt=dword", 0x12345678u);
            Assert.Equal(0x12345678u, rtu.Read("start=5,obj=hreg,fmt=dword"));
            Assert.Throws<SlaveException>(() => rtu.ReadInputRegisters(1000, 1));
        }
        finally
        {
            pair.Kill();
            Directory.Delete(dir, true);
        }
    }
}
