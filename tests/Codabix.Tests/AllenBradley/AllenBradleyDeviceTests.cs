using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Tests.Engine;
using static Codabix.Tests.Engine.ProjectHost;

namespace Codabix.Tests.AllenBradley;

/// <summary>
/// The Allen-Bradley device plugin in the running program over the libplctag stand-in (stubs/libplctag, in-memory tags):
/// a channel added to the plugin's device, its variables added as nodes under its Variables (the node's Path is the tag
/// address). Without a licence a channel does not connect, so the tests start the worker as a licensed channel does.
/// </summary>
[Collection(EngineCollection.Name)]
public class AllenBradleyDeviceTests
{
    /// <summary>A DINT node and a REAL[4] array node are written into the PLC's tags and read back from them by the worker.</summary>
    [Fact]
    public async Task DintAndRealArrayNodes_AreWrittenToTheTags_AndReadBack()
    {
        using var host = new ProjectHost();
        host.Start();
        var channel = AddChannel(host, "PLC");
        var tag = "T" + Guid.NewGuid().ToString("N");
        var counter = AddVariable(host, channel, "Counter", tag, CodabixTypeCode.Int32);
        var reals = AddVariable(host, channel, "Reals", "Reals" + tag + "[0..3]", CodabixTypeCode.Single, true);
        var worker = StartLicensed(channel, "AllenBradleyChannelWorker");
        try
        {
            await WriteAsync(host, counter, -42);
            await WriteAsync(host, reals, new[] { 0.5f, 1.5f, 2.5f, 3.5f });

            Assert.Equal(-42, (await ReadAsync(host, counter)).Value);
            Assert.Equal(new object[] { 0.5f, 1.5f, 2.5f, 3.5f }, ((System.Collections.IEnumerable)(await ReadAsync(host, reals)).Value!).Cast<object>());
        }
        finally
        {
            StopWorker(worker);
        }
    }

    /// <summary>
    /// A channel switched on without a licence volume does not connect; a node whose tag the PLC knows with another element
    /// size (a DINT read as INT) reads as bad.
    /// </summary>
    [Fact]
    public async Task AChannelWithoutLicenceVolume_DoesNotConnect_AndAKnownTagOfAnotherSizeReadsAsBad()
    {
        using var host = new ProjectHost();
        host.Start();
        var unlicensed = AddChannel(host, "Unlicensed");
        var channel = AddChannel(host, "PLC");
        await host.SwitchOnWithoutLicenceAsync(unlicensed);

        var tag = "T" + Guid.NewGuid().ToString("N");
        var counter = AddVariable(host, channel, "Counter", tag, CodabixTypeCode.Int32);
        var shortCounter = AddVariable(host, channel, "ShortCounter", tag, CodabixTypeCode.Int16);
        var worker = StartLicensed(channel, "AllenBradleyChannelWorker");
        try
        {
            await WriteAsync(host, counter, 7);
            var value = await ReadAsync(host, shortCounter);
            Assert.True(value.Status.IsBad());
            Assert.Contains("BAD_SIZE", value.Status.StatusText);
        }
        finally
        {
            StopWorker(worker);
        }
    }

    /// <summary>Adds a channel named so (with the default settings: 127.0.0.1, Logix, CIP path 1,0) to the plugin's device.</summary>
    private static CodabixDeviceChannel AddChannel(ProjectHost host, string name)
    {
        var channel = host.AddChannel("AllenBradleyDevice", "AllenBradleyChannel", name);
        Assert.Equal(name, channel.Binding.Node!.Name);
        return channel;
    }

    /// <summary>Creates a variable node under the channel's Variables, as a user does in the node tree.</summary>
    private static ICodabixNode AddVariable(ProjectHost host, CodabixDeviceChannel channel, string name, string address, CodabixTypeCode type, bool array = false) =>
        host.CreateVariable((ICodabixEntity)Get(channel, "Variables"), name, address, type, array);

    /// <summary>Writes the node's value to the PLC (the write's status is good).</summary>
    private static async Task WriteAsync(ProjectHost host, ICodabixNode node, object value)
    {
        var status = await host.WriteValueAsync(node, value) ?? default;
        Assert.False(status.IsBad(), status.ToString());
    }

    /// <summary>Reads the node from the PLC (the worker writes the value it read under a lock of its own).</summary>
    private static async Task<CodabixNodeValue> ReadAsync(ProjectHost host, ICodabixNode node) => (await host.ReadValuesAsync(node))[0];
}
