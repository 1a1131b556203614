using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Tests.Engine;
using TwinCAT.Ads;

namespace Codabix.Tests.Devices;

/// <summary>
/// The Beckhoff device plugin in the running program against the TwinCAT.Ads stand-in's ADS device (the channel's default
/// AMS address 127.0.0.1.1.1:851): a channel added to the plugin's device as the configuration does, whose Browse creates
/// the nodes of the PLC's symbols, which then read and write the symbols.
/// </summary>
[Collection(EngineCollection.Name)]
public class BeckhoffDeviceTests
{
    [Fact]
    public async Task AChannelWithoutLicenceVolume_DoesNotConnect()
    {
        AdsTarget.Get("127.0.0.1.1.1", 851);
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host);
        await host.SwitchOnAsync(channel);
        await WaitForAsync(() => channel.Status.Code == -1);
        Assert.StartsWith("Free-use license exceeded", channel.Status.Text);
    }

    /// <summary>
    /// Behind the licence check (the worker as a licensed channel starts it): Browse creates the nodes of the PLC's symbols,
    /// which then read and write the symbols; a symbol the PLC does not have reads as bad.
    /// </summary>
    [Fact]
    public async Task Browse_CreatesTheSymbolNodes_WhichReadAndWriteTheSymbols()
    {
        var plc = AdsTarget.Get("127.0.0.1.1.1", 851);
        plc.Define("MAIN.counter", (short)7);
        plc.Define("MAIN.setpoint", 1.5);

        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host);
        var worker = Activator.CreateInstance(channel.GetType().Assembly.GetType("AdsChannelWorker")!, channel, null)!;
        Invoke(worker, "Start");
        try
        {
            await WaitForAsync(() => channel.Status.Code == 1);
            await ((Task)Invoke(worker, "Browse")!).WaitAsync(TimeSpan.FromSeconds(20));

            var counter = FindNode(host, channel, "MAIN", "counter");
            Assert.Equal("MAIN.counter", counter.Path);
            Assert.Equal((short)7, (await ReadValueAsync(host, counter)).Value);

            var setpoint = FindNode(host, channel, "MAIN", "setpoint");
            using (var nodeLock = await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write))
                Assert.False((await nodeLock.WriteNodeValuesAsync(new CodabixWriteNodeValueTuple(setpoint, new CodabixNodeValue(2.25))).WaitAsync(TimeSpan.FromSeconds(20)))[0]?.IsBad());
            await WaitForAsync(() => (double)plc.GetValue("MAIN.setpoint") == 2.25);

            using (var nodeLock = await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write))
                nodeLock.UpdateNode(counter.Identifier, new CodabixNodeStructure { Path = "MAIN.missing" });
            var missing = await ReadValueAsync(host, counter);
            Assert.True(missing.Status.IsBad());
            Assert.Contains("not found", missing.Status.StatusText);
        }
        finally
        {
            Invoke(worker, "PrepareStop");
            Invoke(worker, "Stop");
        }
    }

    /// <summary>Adds a channel with the default settings to the plugin's device.</summary>
    private static CodabixDeviceChannel AddChannel(ProjectHost host)
    {
        var device = (ICodabixDevice)((ICodabixEntityService)host.GetService<ICodabixDeviceService>()).GetEntities().Single(d => d.GetType().Name == "AdsDevice");
        var channel = (CodabixDeviceChannel)Activator.CreateInstance(device.GetType().Assembly.GetType("AdsChannel")!, true)!;
        channel.Name = "PLC";
        device.Channels.GetType().GetMethod("Add", new[] { channel.GetType() })!.Invoke(device.Channels, new object[] { channel });
        device.Save();
        return channel;
    }

    /// <summary>A node under the channel's variables.</summary>
    private static ICodabixNode FindNode(ProjectHost host, CodabixDeviceChannel channel, params string[] path)
    {
        var variables = (Codabix.EntityModel.ICodabixEntity)channel.GetType().GetProperty("Variables")!.GetValue(channel)!;
        using var nodeLock = host.GetService<ICodabixNodeService>().EnterLock();
        return variables.Binding.Node.FindNode(path) ?? throw new KeyNotFoundException(string.Join("/", path));
    }

    /// <summary>Reads the node from the device (the worker writes the value it read under a lock of its own).</summary>
    private static async Task<CodabixNodeValue> ReadValueAsync(ProjectHost host, ICodabixNode node)
    {
        var read = new TaskCompletionSource<CodabixNodeValue>(TaskCreationOptions.RunContinuationsAsynchronously);
        using (var nodeLock = host.GetService<ICodabixNodeService>().EnterLock())
            nodeLock.ReadNodeValuesWithCallback(new[] { node }, 0, values => read.SetResult(values[0]));
        return await read.Task.WaitAsync(TimeSpan.FromSeconds(20));
    }

    private static object? Invoke(object target, string method) => target.GetType().GetMethod(method)!.Invoke(target, null);

    private static async Task WaitForAsync(Func<bool> condition)
    {
        for (var i = 0; i < 100 && !condition(); i++)
            await Task.Delay(100);

        Assert.True(condition());
    }

}
