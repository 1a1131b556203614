using Codabix.EntityModel;
using Codabix.EntityModel.Modules.Device;
using Codabix.Tests.Engine;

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
        var counter = AddVariable(host, channel, "Counter", tag, CodabixType.GetType(CodabixTypeCode.Int32));
        var reals = AddVariable(host, channel, "Reals", "Reals" + tag + "[0..3]", CodabixType.GetType(CodabixTypeCode.Single, true));
        var worker = StartWorker(channel);
        try
        {
            await WriteAsync(host, counter, -42);
            await WriteAsync(host, reals, new[] { 0.5f, 1.5f, 2.5f, 3.5f });

            Assert.Equal(-42, (await ReadAsync(host, counter)).Value);
            Assert.Equal(new object[] { 0.5f, 1.5f, 2.5f, 3.5f }, ((System.Collections.IEnumerable)(await ReadAsync(host, reals)).Value!).Cast<object>());
        }
        finally
        {
            Invoke(worker, "PrepareStop");
            Invoke(worker, "Stop");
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
        await host.SwitchOnAsync(unlicensed);
        await WaitForAsync(() => unlicensed.Status.Code == -1);
        Assert.StartsWith("Free-use license exceeded", unlicensed.Status.Text);

        var tag = "T" + Guid.NewGuid().ToString("N");
        var counter = AddVariable(host, channel, "Counter", tag, CodabixType.GetType(CodabixTypeCode.Int32));
        var shortCounter = AddVariable(host, channel, "ShortCounter", tag, CodabixType.GetType(CodabixTypeCode.Int16));
        var worker = StartWorker(channel);
        try
        {
            await WriteAsync(host, counter, 7);
            var value = await ReadAsync(host, shortCounter);
            Assert.True(value.Status.IsBad());
            Assert.Contains("BAD_SIZE", value.Status.StatusText);
        }
        finally
        {
            Invoke(worker, "PrepareStop");
            Invoke(worker, "Stop");
        }
    }

    /// <summary>Adds a channel named so (with the default settings: 127.0.0.1, Logix, CIP path 1,0) to the plugin's device.</summary>
    private static CodabixDeviceChannel AddChannel(ProjectHost host, string name)
    {
        var device = (ICodabixDevice)((ICodabixEntityService)host.GetService<ICodabixDeviceService>()).GetEntities().Single(d => d.GetType().Name == "AllenBradleyDevice");
        var channels = device.Channels;
        var channel = (CodabixDeviceChannel)channels.GetType().GetMethod("CreateItem", Type.EmptyTypes)!.Invoke(channels, null)!;
        channel.Name = name;
        channels.GetType().GetMethod("Add", new[] { channel.GetType() })!.Invoke(channels, new object[] { channel });
        device.Save();
        Assert.Equal(name, channel.Binding.Node!.Name);
        return channel;
    }

    /// <summary>Creates a variable node under the channel's Variables, as a user does in the node tree.</summary>
    private static ICodabixNode AddVariable(ProjectHost host, CodabixDeviceChannel channel, string name, string address, CodabixType type)
    {
        var variables = (ICodabixEntity)channel.GetType().GetProperty("Variables")!.GetValue(channel)!;
        using var nodeLock = host.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write);
        return nodeLock.CreateNode(new CodabixNodeStructure { Name = name, ParentIdentifier = variables.Binding.Node!.Identifier, Type = CodabixNodeType.Value, ValueType = type, Path = address });
    }

    /// <summary>Starts the channel's worker as a licensed channel's start makes it.</summary>
    private static object StartWorker(CodabixDeviceChannel channel)
    {
        var worker = Activator.CreateInstance(channel.GetType().Assembly.GetType("AllenBradleyChannelWorker")!, channel, null)!;
        Invoke(worker, "Start");
        return worker;
    }

    /// <summary>Writes the node's value to the PLC (the write's status is good).</summary>
    private static async Task WriteAsync(ProjectHost host, ICodabixNode node, object value)
    {
        using var nodeLock = await host.GetService<ICodabixNodeService>().EnterLockAsync(CodabixNodeLockMode.Write);
        var status = (await nodeLock.WriteNodeValuesAsync(new CodabixWriteNodeValueTuple(node, new CodabixNodeValue(value))).WaitAsync(TimeSpan.FromSeconds(20)))[0] ?? default;
        Assert.False(status.IsBad(), status.ToString());
    }

    /// <summary>Reads the node from the PLC (the worker writes the value it read under a lock of its own).</summary>
    private static async Task<CodabixNodeValue> ReadAsync(ProjectHost host, ICodabixNode node)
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
