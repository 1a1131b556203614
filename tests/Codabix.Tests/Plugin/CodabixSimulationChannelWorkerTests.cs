using Codabix.Plugin;

namespace Codabix.Tests.Plugin;

public sealed class SimulatedVariable : CodabixBasicModuleVariable<SimulatedVariable>
{
}

/// <summary>
/// A device channel whose device is simulated, as the device plugins declare it (CreateChannelWorker returns the simulation worker).
/// </summary>
public sealed class SimulatedChannel : CodabixBasicDeviceChannel<CodabixBasicModuleVariableCollection<SimulatedVariable>, SimulatedVariable, object>
{
    public long? LicenseChannelCountExceededNumber { get; init; }

    protected override CodabixBasicChannelWorker<CodabixBasicModuleVariableCollection<SimulatedVariable>, SimulatedVariable, object> CreateChannelWorker() =>
        new CodabixSimulationChannelWorker<CodabixBasicModuleVariableCollection<SimulatedVariable>, SimulatedVariable, object>(this, this.LicenseChannelCountExceededNumber);
}

public class CodabixSimulationChannelWorkerTests
{
    // the worker completes the read/write tasks on its own thread: waiting (not awaiting) keeps the test off that thread
    private static void Wait(Task task) => Assert.True(task.Wait(TimeSpan.FromSeconds(10)));

    private static T Wait<T>(Task<T> task)
    {
        Wait((Task)task);
        return task.Result;
    }

    private static (SimulatedChannel Channel, NodeTreeStandIn.Node A, NodeTreeStandIn.Node B) StartChannel(long? licenseChannelCountExceededNumber)
    {
        var tree = new NodeTreeStandIn();
        var channel = new SimulatedChannel { LicenseChannelCountExceededNumber = licenseChannelCountExceededNumber };
        channel.Binding.Bind(tree.EntityService, tree.Add("/Nodes/Channel", CodabixTypeCode.String).Proxy);

        NodeTreeStandIn.Node AddVariable(string name)
        {
            var variable = new SimulatedVariable();
            channel.Variables.Add(variable);
            var node = tree.Add("/Nodes/Channel/" + name, CodabixTypeCode.Int32);
            variable.Binding.Bind(tree.EntityService, node.Proxy);
            return node;
        }

        var (a, b) = (AddVariable("A"), AddVariable("B"));
        channel.Start();
        return (channel, a, b);
    }

    [Fact]
    public void ValuesWrittenThroughTheQueue_AreReadBackFromTheDevice()
    {
        var (channel, a, b) = StartChannel(null);
        try
        {
            var writer = Assert.Single(a.Writers);
            var statuses = Wait(writer.WriteValuesAsync(new[] { new CodabixWriteNodeValueTuple(a.Proxy, new CodabixNodeValue(42)) }));
            Assert.False(Assert.Single(statuses)!.Value.IsBad());
            Assert.Equal(42, a.Value!.Value);

            a.Value = null;
            Wait(Assert.Single(a.Readers).ReadValuesAsync(new[] { a.Proxy, b.Proxy }));

            Assert.Equal(42, a.Value!.Value);
            Assert.Equal(0, b.Value!.Value);
            Assert.False(b.Value.Status.IsBad());
        }
        finally
        {
            channel.Stop();
        }

        Assert.Empty(a.Readers);
        Assert.Empty(a.Writers);
    }

    [Fact]
    public void AFailingDevice_SetsABadStatusOnReadAndWrite()
    {
        var (channel, a, _) = StartChannel(3);
        try
        {
            Wait(Assert.Single(a.Readers).ReadValuesAsync(new[] { a.Proxy }));
            Assert.True(a.Value!.Status.IsBad());
            Assert.Null(a.Value.Value);
            Assert.Contains("license allows only 3 channels", a.Value.Status.StatusText);

            var statuses = Wait(Assert.Single(a.Writers).WriteValuesAsync(new[] { new CodabixWriteNodeValueTuple(a.Proxy, new CodabixNodeValue(7)) }));
            Assert.True(Assert.Single(statuses)!.Value.IsBad());

            Assert.Equal(-1, channel.Status.Code);
            Assert.Equal(a.Value.Status.StatusText, channel.Status.Text);
        }
        finally
        {
            channel.Stop();
        }
    }
}
