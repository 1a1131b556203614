using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using Codabix;
using Codabix.EntityModel;
using MQTTnet;
using MQTTnet.Protocol;
using Lorvirix;

// The channel's runtime (the path StartCore takes while UseDataflow is off): connects to the broker, subscribes the topics,
// writes received payloads into the nodes and publishes values written to the nodes; reconnects when the connection is lost.
partial class MqttBridge
{
    public void Start()
    {
        this.cancellationTokenSource = new CancellationTokenSource();
        this.publishingQueue = new ConcurrentQueue<(CodabixNodeValue, ModuleVariable.VariableSummary, Func<Exception, Task>)>();
        this.connectSemaphore = new SemaphoreSlim(0);

        using (this.codabixService.LockRead())
        {
            this.nodes = this.EnumerateNodes(this.codabixEntity.Topics).ToDictionary(item => item.Item1, item => item.Item2);
            this.nodesByTopic = this.nodes.GroupBy(item => item.Value.GetTopic()).ToDictionary(group => group.Key, group => group.Select(item => item.Key).ToList());

            this.writer = new DelegatingNodeWriter(this.EnqueueWrittenValues);
            foreach (var node in this.nodes.Keys)
                node.RegisterWriter(this.writer);
        }

        this.publishTask = Task.Run(() => this.RunAsync(this.cancellationTokenSource.Token));
    }

    public void Stop()
    {
        using (this.codabixService.LockRead())
        {
            foreach (var node in this.nodes.Keys)
                node.UnregisterWriter(this.writer);
        }

        this.cancellationTokenSource.Cancel();
        this.connectSemaphore.Release();
        try
        {
            this.publishTask.Wait(TimeSpan.FromSeconds(10));
        }
        catch (AggregateException)
        {
        }

        this.cancellationTokenSource.Dispose();
    }

    private async Task RunAsync(CancellationToken token)
    {
        // over the licence volume the channel does not connect (as the dataflow path refuses to start)
        if (this.closeApplicationWhenLastEndpointDisconnected is long limit)
        {
            this.codabixEntity.LogError(Resources.Channel_LicenseVolumeExceeded, limit);
            await this.codabixEntity.Status.UpdateAsync(-1, string.Format(CultureInfo.InvariantCulture, Resources.Channel_LicenseVolumeExceeded, limit), CodabixEntityStatusCategory.Error);
            return;
        }

        while (!token.IsCancellationRequested)
        {
            var (builder, qualityOfService) = await this.GenerateCodabixEntityMqttClientOptionsBuilderAsync();
            using var client = new MqttClientFactory().CreateMqttClient();
            var disconnected = new TaskCompletionSource();
            client.ApplicationMessageReceivedAsync += this.OnMessageAsync;
            client.DisconnectedAsync += _ => { disconnected.TrySetResult(); return Task.CompletedTask; };

            try
            {
                await this.UpdateConnectionStateAsync(0, Resources.Channel_StartingBuffer);
                var result = await client.ConnectAsync(builder.Build(), token).ConfigureAwait(false);
                if (result.ResultCode != MqttClientConnectResultCode.Success)
                    throw new InvalidOperationException(string.IsNullOrEmpty(result.ReasonString) ? result.ResultCode.ToString() : result.ReasonString);

                if (this.nodesByTopic.Count > 0)
                {
                    var subscribe = new MqttClientSubscribeOptionsBuilder();
                    foreach (var topic in this.nodesByTopic.Keys)
                        subscribe.WithTopicFilter(topic, qualityOfService);

                    await client.SubscribeAsync(subscribe.Build(), token).ConfigureAwait(false);
                }

                await this.UpdateConnectionStateAsync(100, Resources.Channel_StartedBuffer);

                var publishing = PublishQueuedValuesAsync(this.connectSemaphore, this.publishingQueue, token, qualityOfService, client);
                await Task.WhenAny(disconnected.Task, Task.Delay(Timeout.Infinite, token)).ConfigureAwait(false);

                // the publishing loop ends at the first release that finds the queue empty
                this.connectSemaphore.Release();
                await publishing.ConfigureAwait(false);

                if (!token.IsCancellationRequested)
                    await this.UpdateConnectionStateAsync(-1, Resources.Channel_BufferConnectionLost);
                else if (client.IsConnected)
                    await client.DisconnectAsync(new MqttClientDisconnectOptions(), CancellationToken.None).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex.CanCatch() && !token.IsCancellationRequested)
            {
                await this.codabixEntity.Status.UpdateAsync(-1, ex.InnerException?.Message ?? ex.Message, CodabixEntityStatusCategory.Error);
            }
            catch (OperationCanceledException)
            {
            }

            if (this.closeApplicationWhenLastEndpointDisconnected != null)
                break;

            if (!token.IsCancellationRequested)
                await this.DelayBeforeReconnectAsync();
        }

        // values written after the connection ended are refused
        while (this.publishingQueue.TryDequeue(out var request))
            await request.Item3(new OperationCanceledException());
    }

    private void EnqueueWrittenValues(IReadOnlyList<CodabixWriteNodeValueTuple> values, Action<IReadOnlyList<CodabixNodeValueStatus?>> complete)
    {
        var statuses = new CodabixNodeValueStatus?[values.Count];
        var pending = 1;

        for (var i = 0; i < values.Count; i++)
        {
            if (!this.nodes.TryGetValue(values[i].Node, out var summary))
                continue;

            // the channel the licence check refused does not connect: the value is refused at once
            if (this.closeApplicationWhenLastEndpointDisconnected is long limit)
            {
                statuses[i] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, string.Format(CultureInfo.InvariantCulture, Resources.Channel_LicenseVolumeExceeded, limit));
                continue;
            }

            var index = i;
            Interlocked.Increment(ref pending);
            this.publishingQueue.Enqueue((values[i].Value, summary, ex =>
            {
                if (ex != null)
                    statuses[index] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);

                if (Interlocked.Decrement(ref pending) == 0)
                    complete(statuses);

                return Task.CompletedTask;
            }));
            this.connectSemaphore.Release();
        }

        if (Interlocked.Decrement(ref pending) == 0)
            complete(statuses);
    }

    private void UpdateCodabixState(ICodabixNodeLock nodeLock, Func<CodabixNodeValue> nextValue, List<ICodabixNode> nodeIds)
    {
        // values from the device: written without a completion callback, so they are stored and not handed to the node writers
        this.codabixService.NodeService.WriteNodeValuesScheduled(nodeIds.Select(node => new CodabixWriteNodeValueTuple(node, nextValue(), this.writer)).ToArray());
    }

    private Task DelayAsync(int milliseconds, string reason) => Task.Delay(milliseconds, this.cancellationTokenSource.Token).ContinueWith(_ => { });

    internal static string GetPayloadText(CodabixNodeValue value) => Convert.ToString(value.Value, CultureInfo.InvariantCulture) ?? string.Empty;

    private static byte[] GetOrCreateNodeValuePublishBuffer(CodabixNodeValue value) => Encoding.UTF8.GetBytes(GetPayloadText(value));
}
