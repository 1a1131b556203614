using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Tests.Engine;
using static Codabix.Tests.Engine.ProjectHost;
using H1Driver;

namespace Codabix.Tests.Devices;

/// <summary>
/// The H1 device plugin in the running program against the H1 driver stand-in's station (the channel's default station
/// address 08-00-06-01-00-01): a channel added to the plugin's device as the configuration does, whose variable nodes read
/// the station's data blocks through the primary connection and write them through the secondary one.
/// </summary>
[Collection(EngineCollection.Name)]
public class H1DeviceTests
{
    private const string StationAddress = "08-00-06-01-00-01";

    [Fact]
    public async Task AChannelWithoutLicenceVolume_DoesNotConnect()
    {
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host);
        try
        {
            await host.SwitchOnWithoutLicenceAsync(channel);
        }
        finally
        {
            channel.Stop();
        }
    }

    /// <summary>
    /// Behind the licence check: two variables read the station's data block, a node write lands there; an address the station
    /// does not have and a path that is no address read as bad.
    /// </summary>
    [Fact]
    public async Task Variables_ReadTheStation_AndANodeWriteLandsThere()
    {
        var station = H1Station.Get(StationAddress);
        station.DefineDataBlock(1, 20);
        station.Write(1, 20, 0x12, 0x34);
        station.Write(1, 4, BitConverter.GetBytes(1.5f).Reverse().ToArray());

        await RunChannelAsync(async (host, createNode) =>
        {
            var word = createNode("Word", "DB1.DW 10", CodabixTypeCode.Int16);
            var real = createNode("Real", "DB1.DD 2", CodabixTypeCode.Double);
            var missing = createNode("Missing", "DB9.DW 0", CodabixTypeCode.Int16);
            var wrong = createNode("Wrong", "DB1.XY", CodabixTypeCode.Int16);
            var values = await host.ReadValuesAsync(word, real, missing, wrong);
            Assert.Equal((short)0x1234, values[0].Value);
            Assert.Equal(1.5, values[1].Value);
            Assert.True(values[2].Status.IsBad());
            Assert.Contains("DataAreaNotValid", values[2].Status.StatusText);
            Assert.True(values[3].Status.IsBad());

            Assert.False((await host.WriteValueAsync(word, (short)-2))?.IsBad());
            Assert.Equal(new byte[] { 0xFF, 0xFE }, station.Read(1, 20, 2));
        });
    }

    /// <summary>The codings a path names: bits of a data word (a bit write keeps the others), left and right bytes, BCD arrays, BIN;
    /// a value that does not fit the operand is not written.</summary>
    [Fact]
    public async Task Paths_NameBitsBytesAndBcdArrays()
    {
        var station = H1Station.Get(StationAddress);
        station.DefineDataBlock(2, 10);
        station.Write(2, 0, 0x81, 0x02, 0x12, 0x34, 0x09, 0x99, 0xFF, 0x80);

        await RunChannelAsync(async (host, createNode) =>
        {
            var bit = createNode("Bit", "DB2.DX 0.15", CodabixTypeCode.Boolean);
            var bits = createNode("Bits", "DB2.DX 0.0,3", CodabixTypeCode.Boolean, true);
            var bcd = createNode("Bcd", "DB2.DW 1,2 BCD", CodabixTypeCode.Int16, true);
            var left = createNode("Left", "DB2.DL 3", CodabixTypeCode.Byte);
            var right = createNode("Right", "DB2.DR 3", CodabixTypeCode.Int16);
            var bin = createNode("Bin", "DB2.DW 1 BIN", CodabixTypeCode.Int16);
            var values = await host.ReadValuesAsync(bit, bits, bcd, left, right, bin);
            Assert.Equal(true, values[0].Value);
            Assert.Equal(new[] { false, true, false }, values[1].Value);
            Assert.Equal(new short[] { 1234, 999 }, values[2].Value);
            Assert.Equal((byte)0xFF, values[3].Value);
            Assert.Equal((short)-128, values[4].Value);
            // The format BIN the path names is the binary coding (the default).
            Assert.Equal((short)0x1234, values[5].Value);

            Assert.False((await host.WriteValueAsync(bit, false))?.IsBad());
            Assert.Equal(new byte[] { 0x01, 0x02 }, station.Read(2, 0, 2));
            Assert.True((await host.WriteValueAsync(left, (short)300))?.IsBad());
            Assert.Equal(new byte[] { 0xFF }, station.Read(2, 6, 1));
        });
    }

    private delegate ICodabixNode CreateVariable(string name, string path, CodabixTypeCode type, bool array = false);

    /// <summary>Adds a channel with the default settings to the plugin's device, starts its worker as a licensed channel does
    /// and runs the action with a function that creates a variable node under the channel.</summary>
    private static async Task RunChannelAsync(Func<ProjectHost, CreateVariable, Task> action)
    {
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host);
        var worker = StartLicensed(channel, "H1ChannelWorker");
        try
        {
            await WaitForAsync(() => channel.Status.Code == 1);
            var variables = (ICodabixEntity)Get(channel, "Variables");
            ICodabixNode CreateNode(string name, string path, CodabixTypeCode type, bool array = false) => host.CreateVariable(variables, name, path, type, array);
            await action(host, CreateNode);
        }
        finally
        {
            StopWorker(worker);
        }
    }

    private static CodabixDeviceChannel AddChannel(ProjectHost host) => host.AddChannel("H1Device", "H1DeviceChannel", "Station");
}
