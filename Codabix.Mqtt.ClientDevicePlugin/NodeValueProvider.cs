/*
 * Feeds MQTT messages into Codabix node values by running two loops side by side until
 * cancellation. One loop subscribes to all configured topics each time the driver becomes ready.
 * For each topic that fails to subscribe, it writes a Bad status to every node mapped to that
 * topic. The other loop receives messages and writes a value derived from each payload to every
 * node mapped to the message's topic. Both loops get the driver and the topic-to-nodes map from
 * the same MqttDataContext.
 */
using Codabix;
using Codabix.ComponentModel.Dataflow;
using Codabix.ComponentModel.Dataflow.Specialized;

internal sealed partial class NodeValueProvider : CodabixDataProvider<CodabixNodeRequest>.Async
{
    protected override async Task RunCoreAsync(CodabixDataContext context, CancellationToken cancellationToken)
    {
        // Both loops stop only when Cancel is set, so the task ends after both have seen it.
        await Task.WhenAll(RunWaitLoopAsync(), RunLoopAsync())
            .ConfigureAwait(false);
    }
    async Task RunWaitLoopAsync()
    {
        // Holds whether topics were subscribed during the current ready period, so a driver that
        // goes down and comes back is subscribed again.
        bool WasReady = false;
        while (!this.Cancel)
        {
            // The loop waits while the driver is not ready or topics are already subscribed. It
            // subscribes only when the driver is ready and WasReady is false.
            if (!this.Context.Driver.IsReady | WasReady)
            {
                await this.DelayAsync(100)
                    .ConfigureAwait(false);
                // Once the driver reports not ready, WasReady becomes false. Example: ready,
                // subscribe, ready, ready, not ready (reset), ready, subscribe again.
                if (WasReady)
                    WasReady = this.Context.Driver.IsReady;
            }
            else
            {
                await SubscribeTopicsAsync().ConfigureAwait(false);
                WasReady = true;
            }
        }
    }
    async Task RunLoopAsync()
    {
        while (!this.Cancel)
        {
            if (!this.Context.Driver.IsReady)
            {
                await this.DelayAsync(100).ConfigureAwait(false);
                continue;
            }
            // Each call waits for at most one message. The outer loop checks readiness again
            // between messages.
            await RunSubscribeLoop().ConfigureAwait(false);
        }
    }
    async Task RunSubscribeLoop()
    {
        var (Driver, SubscribedTopics) = MqttDeviceChannel.MqttDataContext.FromContext(this.Context);
        // Messages whose topic has no mapped nodes are dropped.
        if (await Driver.TryReceiveMessageAsync(this.CancelToken, out var Message).ConfigureAwait(false)
            && SubscribedTopics.TryGetValue(Message.Item1, out var TopicNodes))
        {
            var Nodes = new CodabixWriteNodeValueTuple[TopicNodes.Length];
            for (int i = 0; i < TopicNodes.Length; i++)
            {
                var Node = TopicNodes[i].CreateOutputNode();
                var Value = GetPublishValue(Message.Item2, TopicNodes[i].Path);
                Nodes[i] = new CodabixWriteNodeValueTuple(Node, Value, this);
            }
            await this.OfferNodeValuesAsync(Nodes).ConfigureAwait(false);
        }
    }
    async Task SubscribeTopicsAsync()
    {
        var (Driver, SubscribedTopics) = MqttDeviceChannel.MqttDataContext.FromContext(this.Context);
        var Results = await Driver.SubscribeAsync(SubscribedTopics.Keys, this.CancelToken).ConfigureAwait(false);
        foreach (var (Failed, Message, Topic) in Results.Where(x => x.Item1))
        {
            if(!SubscribedTopics.TryGetValue(Topic, out var TopicNodes))
                continue;
            var E = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, Message);
            var Nodes = new CodabixWriteNodeValueTuple[TopicNodes.Length];
            for (int i = 0; i < TopicNodes.Length; i++)
            {
                var Node = TopicNodes[i].CreateOutputNode();
                var Val = new CodabixNodeValue(null, E);
                Nodes[i] = new CodabixWriteNodeValueTuple(Node, Val, this);
            }
            await this.OfferNodeValuesAsync(Nodes).ConfigureAwait(false);
        }
    }
}
