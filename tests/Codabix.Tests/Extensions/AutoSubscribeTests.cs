using System.Collections.Concurrent;
using Codabix.Tests.Engine;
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
}
