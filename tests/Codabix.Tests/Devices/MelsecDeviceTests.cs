using System.Runtime.InteropServices;
using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Tests.Engine;
using static Codabix.Tests.Engine.ProjectHost;

namespace Codabix.Tests.Devices;

/// <summary>
/// The Melsec device plugin in the running program against the codabix-melsecqjdll stand-in's device memory (the station
/// of the channel's default address 127.0.0.1:5002): a channel added to the plugin's device as the configuration does, with
/// variable nodes under its Variables node whose paths are device addresses.
/// </summary>
[Collection(EngineCollection.Name)]
public class MelsecDeviceTests
{
    [Fact]
    public async Task AChannelWithoutLicenceVolume_DoesNotConnect()
    {
        using var host = new ProjectHost();
        host.Start();
        await host.SwitchOnWithoutLicenceAsync(AddChannel(host));
    }

    /// <summary>
    /// Behind the licence check (the worker as a licensed channel starts it): the variables read words, double words, reals,
    /// bits and bits of words from the device memory (adjoining ones in one block), a node write lands there, and addresses
    /// that do not exist, do not parse or do not fit the node's type read as bad without spoiling the others.
    /// </summary>
    [Fact]
    public async Task Variables_ReadAndWriteTheDeviceMemory()
    {
        var device = new Station();
        device.Write("MQJWrW", 'D', 100, new short[] { 7, -2 });
        device.Write("MQJWrDW", 'D', 102, new[] { 70000 });
        device.Write("MQJWrReal", 'R', 10, new[] { 1.5f, 2.5f });
        device.Write("MQJWrBit", 'M', 5, new byte[] { 1 });
        device.Write("MQJWrW", 'D', 200, new short[] { 8 });
        device.Write("MQJWrW", 'X', 16, new short[] { 0x0004 });

        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host);
        var nodes = AddVariables(host, channel, ("D100", CodabixTypeCode.Int16), ("D101", CodabixTypeCode.UInt16), ("D102", CodabixTypeCode.Int32),
            ("R10[2]", CodabixTypeCode.Single), ("M5", CodabixTypeCode.Boolean), ("D200.3", CodabixTypeCode.Boolean), ("X12", CodabixTypeCode.Boolean),
            ("D12287", CodabixTypeCode.Int32), ("Q5", CodabixTypeCode.Int16), ("D300", CodabixTypeCode.Boolean), ("M6", CodabixTypeCode.Boolean));
        var worker = StartLicensed(channel, "MelsecQjChannelWorker");
        try
        {
            await WaitForAsync(() => channel.Status.Code == 1);
            var values = await host.ReadValuesAsync(nodes);
            Assert.Equal(new object?[] { (short)7, (ushort)65534, 70000, new[] { 1.5f, 2.5f }, true, true, true },
                values.Take(7).Select(v => v.Value is ICodabixArray a ? a.ToArray() : v.Value));
            Assert.Contains("out of range", values[7].Status.StatusText);
            Assert.Contains("not a Melsec device address", values[8].Status.StatusText);
            Assert.Contains("does not hold values of type Boolean", values[9].Status.StatusText);
            // M6 lies in M5's bit block and reads its own point, not the block's first one.
            Assert.Equal(false, values[10].Value);

            using (var nodeLock = await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write))
                Assert.All(await nodeLock.WriteNodeValuesAsync(
                    new CodabixWriteNodeValueTuple(nodes[0], new CodabixNodeValue((short)-300)),
                    new CodabixWriteNodeValueTuple(nodes[5], new CodabixNodeValue(false))).WaitAsync(TimeSpan.FromSeconds(20)),
                    status => Assert.False(status?.IsBad()));
            Assert.Equal(new short[] { -300, -2 }, device.Read('D', 100, 2));
            Assert.Equal(new short[] { 0 }, device.Read('D', 200, 1));
        }
        finally
        {
            StopWorker(worker);
        }
    }

    /// <summary>Adds a channel with the default settings to the plugin's device.</summary>
    private static CodabixDeviceChannel AddChannel(ProjectHost host) => host.AddChannel("MelsecQjDevice", "MelsecDeviceChannel", "PLC");

    /// <summary>Creates value nodes under the channel's Variables node, the path of each being its device address.</summary>
    private static ICodabixNode[] AddVariables(ProjectHost host, CodabixDeviceChannel channel, params (string Address, CodabixTypeCode Type)[] variables) =>
        variables.Select(v => host.CreateVariable((ICodabixEntity)Get(channel, "Variables"), v.Address, v.Address, v.Type, v.Address.EndsWith(']'))).ToArray();

    /// <summary>The device memory of the stand-in's station 127.0.0.1:5002, through the stand-in the plugin loads.</summary>
    private sealed unsafe class Station
    {
        private readonly nint library = NativeLibrary.Load(Path.Combine(AppContext.BaseDirectory, "plugins", "Codabix.MelsecDevicePlugin", "libcodabix-melsecqjdll.so"));
        private readonly int handle;

        public Station()
        {
            var open = (delegate* unmanaged<byte*, int, int, int, int, int, int, int, int>)NativeLibrary.GetExport(library, "MQJOpen");
            fixed (byte* ip = "127.0.0.1\0"u8)
                handle = open(ip, 5002, 0, 0, 255, 5000, 5000, 5000);
        }

        public void Write<T>(string function, char device, int address, T[] values) where T : unmanaged
        {
            var call = (delegate* unmanaged<int, int, int, int, T*, int>)NativeLibrary.GetExport(library, function);
            fixed (T* buffer = values)
                Assert.Equal(0, call(handle, device, address, values.Length, buffer));
        }

        public short[] Read(char device, int address, int count)
        {
            var words = new short[count];
            var call = (delegate* unmanaged<int, int, int, int, short*, int>)NativeLibrary.GetExport(library, "MQJRdW");
            fixed (short* buffer = words)
                Assert.Equal(0, call(handle, device, address, count, buffer));
            return words;
        }
    }
}
