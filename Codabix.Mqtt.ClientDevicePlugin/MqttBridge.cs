using System.Collections.Concurrent;
using System.Diagnostics;
using Codabix;
using Codabix.EntityModel;
using Codabix.Mqtt.ClientDevicePlugin;
using MQTTnet;
using MQTTnet.Protocol;
using Lorvirix;

internal sealed partial class MqttBridge
{
    private readonly MqttDeviceChannel codabixEntity;
    private readonly ICodabixEntityService codabixService;
    private readonly long? closeApplicationWhenLastEndpointDisconnected;

    private readonly object syncRoot = new();

    private Dictionary<ICodabixNode, ModuleVariable.VariableSummary> nodes;

    private Dictionary<string, List<ICodabixNode>> nodesByTopic;

    private DelegatingNodeWriter writer;

    private CancellationTokenSource cancellationTokenSource;

    private Task publishTask;
    private ConcurrentQueue<(CodabixNodeValue, ModuleVariable.VariableSummary, Func<Exception, Task>)> publishingQueue;
    private SemaphoreSlim connectSemaphore;

    public MqttBridge(MqttDeviceChannel codabixEntity, long? closeApplicationWhenLastEndpointDisconnected = null)
    {
        this.codabixEntity = codabixEntity;
        this.codabixService = codabixEntity.Binding.Service ?? throw new ArgumentException();

        this.closeApplicationWhenLastEndpointDisconnected = closeApplicationWhenLastEndpointDisconnected;
    }

    private sealed class DelegatingNodeWriter : CodabixNodeWriter
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Action<IReadOnlyList<CodabixWriteNodeValueTuple>, Action<IReadOnlyList<CodabixNodeValueStatus?>>> valueWriterAction;

        public DelegatingNodeWriter(Action<IReadOnlyList<CodabixWriteNodeValueTuple>, Action<IReadOnlyList<CodabixNodeValueStatus?>>> valueWriterAction)
        {
            Guard.DenyNull(valueWriterAction, $"Value of '{nameof(valueWriterAction)}' can't be null", false);
            this.valueWriterAction = valueWriterAction;
        }
        public override Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(IReadOnlyList<CodabixWriteNodeValueTuple> valueTuple)
        {
            TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>> tcs = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>();
            this.valueWriterAction(valueTuple, tcs.SetResult);
            return tcs.Task;
        }
    }

    private async ValueTask<(MqttClientOptionsBuilder, MqttQualityOfServiceLevel)> GenerateCodabixEntityMqttClientOptionsBuilderAsync()
    {
        using (ICodabixNodeLock l = await this.codabixService.LockReadAsync())
        {
            MqttChannelSettings entity = this.codabixEntity.GetSettings();
            entity.Load();

            ApplicationEntity settings = entity.Application;
            TransportEntity settingsTransport = entity.Transport;
            SecuritySettings settingsSecurity = entity.Security;

            MqttClientOptionsBuilder builder = new MqttClientOptionsBuilder()
              .WithTcpServer(settings.BrokerIpAddress, settings.GetBrokerPort())
              .WithTimeout(settingsTransport.GetCommunicationTimeout())
              .WithKeepAlivePeriod(settingsTransport.GetKeepAlivePeriod())
              .WithProtocolVersion((MQTTnet.Formatter.MqttProtocolVersion)settingsTransport.ProtocolVersion)
              .WithTlsOptions(tls => tls
                  .UseTls(settingsSecurity.UseTls)
                  .WithAllowUntrustedCertificates(settingsSecurity.AutoAcceptUntrustedCertificates)
                  .WithIgnoreCertificateChainErrors(settingsSecurity.IgnoreCertificateChainErrors)
                  .WithIgnoreCertificateRevocationErrors(settingsSecurity.IgnoreCertificateRevocationErrors));

            if (settings.LoginType == LoginType.UserPassword)
            {
                builder = builder.WithCredentials(settings.LoginName, settings.LoginPassword);
            }
            return (builder, (MqttQualityOfServiceLevel)entity.Application.SubscriptionQoS);
        }
    }

    private async Task UpdateConnectionStateAsync(int nodeId, string statusMessage)
    {
        try
        {
            await this.codabixEntity.Status.UpdateAsync(nodeId, statusMessage);
        }
        catch (Exception ex) when (ex.CanCatch())
        {
            CodabixRuntimeLog.LogWarning("Failed while Mqtt.Client<name>.Disconnected " + ex.Message);
        }
    }

    private async Task OnMessageAsync(MqttApplicationMessageReceivedEventArgs e)
    {
        var applicationMessage = e.ApplicationMessage;
        string topic = applicationMessage.Topic;
        string payload = applicationMessage.ConvertPayloadToString();
        // try to find subscription
        if (this.nodesByTopic.TryGetValue(topic, out List<ICodabixNode> nodeIds))
        {

            Func<CodabixNodeValue> nextValue = ModuleVariable.VariableSummary.GetNextValueFunction(payload);

            using (ICodabixNodeLock l = await this.codabixService.LockWriteAsync())
            {
                UpdateCodabixState(l, nextValue, nodeIds);
            }
        }
    }

    private async Task DelayBeforeReconnectAsync()
    {
        await this.DelayAsync(100, "Reconnect");
    }

    private IEnumerable<(ICodabixNode, ModuleVariable.VariableSummary)> EnumerateNodes(IEnumerable<ModuleVariable> rootNodes)
    {
        foreach (ModuleVariable variable in rootNodes)
        {
            if (variable.Node.Type.IsFolderNode())
            {
                foreach ((ICodabixNode, ModuleVariable.VariableSummary) item in this.EnumerateNodes(variable))
                {
                    yield return item;
                }
            }
            else
            {
                yield return (variable.Node, new ModuleVariable.VariableSummary(variable));
            }
        }
    }

    private static async Task PublishQueuedValuesAsync(
        SemaphoreSlim publishGate,
        ConcurrentQueue<(CodabixNodeValue, ModuleVariable.VariableSummary, Func<Exception, Task>)> publishQueue,
        CancellationToken cancellationToken,
        MqttQualityOfServiceLevel qualityOfService,
        IMqttClient mqttClient)
    {
        while (true)
        {
            await publishGate.WaitAsync(CancellationToken.None);
            if (!publishQueue.TryDequeue(out var request))
            {
                break;
            }

            Exception ex = null;
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                var applicationMessage = new MqttApplicationMessageBuilder()
                    .WithTopic(request.Item2.GetTopic())
                    .WithPayload(GetOrCreateNodeValuePublishBuffer(request.Item1))
                    .WithPayloadFormatIndicator(mqttClient.Options.ProtocolVersion == MQTTnet.Formatter.MqttProtocolVersion.V500 ? MqttPayloadFormatIndicator.CharacterData : MqttPayloadFormatIndicator.Unspecified)
                    .WithQualityOfServiceLevel(qualityOfService)
                    .Build();

                var wRes = await mqttClient.PublishAsync(applicationMessage, cancellationToken).ConfigureAwait(false);

                if (wRes.ReasonCode != MqttClientPublishReasonCode.Success)
                {
                    throw new InvalidOperationException(String.IsNullOrEmpty(wRes.ReasonString)
                      ? wRes.ReasonCode.ToString()
                      : wRes.ReasonString);
                }
            }
            catch (Exception e) when (e.CanCatch())
            {
                ex = e;
            }
            await request.Item3(ex);
        }
    }
}
