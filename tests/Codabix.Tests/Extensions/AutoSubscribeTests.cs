using System.Collections.Concurrent;
using System.Net;
using Codabix.Plugin;
using Codabix.Tests.Engine;
using Codabix.Tests.Rest;
using Codabix.Tests.Script;

namespace Codabix.Tests.Extensions;

/// <summary>
/// The AutoSubscribe plugin in the running program: a value node whose history options ask for a subscription is
/// subscribed at its history interval with no client subscribed (the node's reader, as a device plugin registers one,
/// sees the subscription and its value lands in the history).
/// </summary>
[Collection(EngineCollection.Name)]
public class AutoSubscribeTests
{
    private sealed class Reader : CodabixNodeReader
    {
        public ConcurrentQueue<int?> Intervals { get; } = new();

        public ConcurrentQueue<ICodabixNode> Removed { get; } = new();

        public override Task ReadValuesAsync(IReadOnlyList<ICodabixNode> nodes) => Task.CompletedTask;

        public override void SubscriptionCreated(IEnumerable<(ICodabixNode, int?, bool)> nodeTuples)
        {
            foreach (var (_, interval, _) in nodeTuples)
                this.Intervals.Enqueue(interval);
        }

        public override void SubscriptionRemoved(IEnumerable<ICodabixNode> nodes)
        {
            foreach (var node in nodes)
                this.Removed.Enqueue(node);
        }
    }

    private static void Update(ProjectHost project, ICodabixNode node, CodabixNodeHistoryOptions options, int interval)
    {
        using var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write);
        lck.UpdateNode(node.Identifier, new CodabixNodeStructure { HistoryOptions = options, HistoryInterval = interval });
    }

    /// <summary>
    /// Setting the history option "Subscription" subscribes the node at its interval; a new interval subscribes it anew
    /// (the subscribed node is not added twice); a node with history but without the option stays unsubscribed; a deleted
    /// node is unsubscribed (the scheduled action does not try to subscribe it again: a removed node has no identifier).
    /// </summary>
    [Fact]
    public void HistoryNode_IsSubscribedAtItsHistoryInterval_AndFollowsItsChanges()
    {
        using var project = new ProjectHost();
        project.Start();
        var reader = new Reader();
        ICodabixNode sensor;
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
        {
            sensor = lck.CreateNode(new CodabixNodeStructure
            {
                ParentIdentifier = lck.FindNode("/Nodes")!.Identifier, Name = "Sensor", Type = CodabixNodeType.Value, ValueType = CodabixType.GetType(CodabixTypeCode.Double),
                HistoryOptions = CodabixNodeHistoryOptions.Active,
            });
            sensor.RegisterReader(reader, 100);
        }

        Update(project, sensor, CodabixNodeHistoryOptions.ValueChange, 300);
        Update(project, sensor, CodabixNodeHistoryOptions.Subscription, 250);
        Assert.True(SpinWait.SpinUntil(() => reader.Intervals.Contains(250), TimeSpan.FromSeconds(10)));

        Update(project, sensor, CodabixNodeHistoryOptions.Subscription, 500);
        Assert.True(SpinWait.SpinUntil(() => reader.Intervals.Contains(500), TimeSpan.FromSeconds(10)));
        Assert.DoesNotContain(300, reader.Intervals);
        Assert.DoesNotContain(project.ReadServiceLog().Split('\n'), l => l.Contains("same key"));

        using var log = new ScriptInterfaceTests.LogWaiter();
        var failed = log.WaitFor("A scheduled node action failed");
        using (var lck = project.GetService<ICodabixNodeService>().EnterLock(CodabixNodeLockMode.Write))
            lck.DeleteNode(sensor.Identifier);
        Assert.Contains(sensor, reader.Removed);
        Assert.False(failed.IsCompleted);
    }

    /// <summary>
    /// A node whose reader a script registered gets the option through the REST API: the PATCH answers (the scheduled
    /// subscription reaches the script's reader, which calls into the script in the PATCH's lock instead of waiting for it:
    /// the lock awaited in an async method was not in the request's flow) and the values the script writes while the node
    /// is subscribed land in the history; its DELETE answers as well.
    /// </summary>
    [Fact]
    public async Task NodeWithAScriptReader_GivenTheOptionThroughRest_Answers_AndGetsHistoryValues()
    {
        using var log = new ScriptInterfaceTests.LogWaiter();
        using var program = new RunningRestProgram();
        var services = CodabixPluginManager.ServiceProvider!;
        var nodeService = services.GetServices<ICodabixNodeService>().First();
        var (_, created) = await program.SendAsync(HttpMethod.Post, "/api/Nodes", new { type = "value", name = "Sensor", parentId = "1", valueType = new { type = "double" } });
        var ready = log.WaitFor("Script 'Feeder': ready");
        const string source = """
            var n = 0, t, node = codabix.findNode('/Nodes/Sensor', true);
            node.addReader({
                readValues: function (nodes) { return [n]; },
                subscriptionCreated: function (nodes) { t = timer.setInterval(function () { codabix.writeNodeValueAsync(node, ++n); }, 50); },
                subscriptionRemoved: function (nodes) { timer.clearInterval(t); logger.log('removed'); }
            });
            logger.log('ready');
            """;
        services.GetServices<ICodabixScriptService>().First().CreateScript(new CodabixScriptStructure { Name = "Feeder", Enabled = true, SourceScript = source, CompiledScript = source });
        await ready;

        var (status, _) = await program.SendAsync(HttpMethod.Patch, "/api/Nodes/" + created!["id"],
            new { type = "value", valueType = new { type = "double" }, historyOptions = "subscription", historyInterval = 100 }).WaitAsync(TimeSpan.FromSeconds(20));
        Assert.Equal(HttpStatusCode.NoContent, status);
        await ProjectHost.WaitForAsync(() =>
        {
            using var lck = nodeService.EnterLock();
            return nodeService.ReadNodeHistoryValues(lck.FindNode("/Nodes/Sensor")!, null, DateTime.UtcNow).Select(v => v.Value).OfType<double>().Distinct().Count() >= 3;
        });

        // deleting it tells the script's reader in the DELETE's lock too
        var removed = log.WaitFor("Script 'Feeder': removed");
        Assert.Equal(HttpStatusCode.NoContent, (await program.SendAsync(HttpMethod.Delete, "/api/Nodes/" + created!["id"]).WaitAsync(TimeSpan.FromSeconds(20))).Status);
        await removed;
    }
}
