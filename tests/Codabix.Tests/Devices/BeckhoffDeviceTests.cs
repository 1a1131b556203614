using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Tests.Engine;
using static Codabix.Tests.Engine.ProjectHost;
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
        await host.SwitchOnWithoutLicenceAsync(AddChannel(host));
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
        var worker = StartLicensed(channel, "AdsChannelWorker");
        try
        {
            await WaitForAsync(() => channel.Status.Code == 1);
            await ((Task)Invoke(worker, "Browse")!).WaitAsync(TimeSpan.FromSeconds(20));

            var counter = FindNode(host, channel, "MAIN", "counter");
            Assert.Equal("MAIN.counter", counter.Path);
            Assert.Equal((short)7, (await host.ReadValuesAsync(counter))[0].Value);

            var setpoint = FindNode(host, channel, "MAIN", "setpoint");
            Assert.False((await host.WriteValueAsync(setpoint, 2.25))?.IsBad());
            await WaitForAsync(() => (double)plc.GetValue("MAIN.setpoint") == 2.25);

            using (var nodeLock = await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write))
                nodeLock.UpdateNode(counter.Identifier, new CodabixNodeStructure { Path = "MAIN.missing" });
            var missing = (await host.ReadValuesAsync(counter))[0];
            Assert.True(missing.Status.IsBad());
            Assert.Contains("not found", missing.Status.StatusText);
        }
        finally
        {
            StopWorker(worker);
        }
    }

    /// <summary>Adds a channel with the default settings to the plugin's device.</summary>
    private static CodabixDeviceChannel AddChannel(ProjectHost host) => host.AddChannel("AdsDevice", "AdsChannel", "PLC");

    /// <summary>A node under the channel's variables.</summary>
    private static ICodabixNode FindNode(ProjectHost host, CodabixDeviceChannel channel, params string[] path) =>
        host.FindNode((ICodabixEntity)Get(channel, "Variables"), path);
}
