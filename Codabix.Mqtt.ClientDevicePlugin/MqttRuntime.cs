using System.Buffers;
using System.Collections.ObjectModel;
using System.Text;
using Codabix;
using Codabix.ComponentModel.Dataflow;
using Codabix.ComponentModel.Dataflow.Specialized;
using Codabix.EntityModel;
using Codabix.Mqtt.ClientDevicePlugin;
using Codabix.Plugin;
using Codabix.Security;
using Lorvirix;
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Protocol;

// The channel's topic variables: their names and folders make the topics (see ModuleVariable.MergeNodeName).
[CodabixEntity(Name = "Topics", KeyType = CodabixEntityKeyType.Name)]
internal sealed class TopicCollection : CodabixBasicModuleVariableCollection<ModuleVariable>
{
}

partial class ModuleVariable
{
    public ModuleVariable()
    {
    }

    public ICodabixNode Node => Binding.Node;

    // the variable's node is named by its Name (the topic part)
    protected override string EntityName => this.Name;

    protected override bool HasEntityName => true;

    // The topic of a variable: the names of its folders below the channel's Topics and its own name, joined by '/'.
    internal static string MergeNodeName(ModuleVariable variable)
    {
        var names = new List<string>();
        for (ICodabixEntityObject? item = variable; item is ModuleVariable current; item = current.Parent)
            names.Insert(0, current.Name);

        return string.Join("/", names);
    }

    partial class VariableSummary
    {
        public ICodabixNode Node => _node;

        public string Topic => _nodeName;

        public string? Path => _node.Name;

        public string GetTopic() => _nodeName;

        public string GetAddressString() => _nodeName;

        public ICodabixNode CreateOutputNode() => _node;

        private string Describe() => _nodeName + " (" + _nodeType + ")";

        // The payload text is the node's new value.
        public static Func<CodabixNodeValue> GetNextValueFunction(string payload) => () => new CodabixNodeValue(payload);
    }
}

partial class ApplicationEntity
{
    private static bool TryDecryptPassword(string? encryptedPassword, out string? password) =>
        CodabixPasswordSecurity.Instance.TryDecryptPassword(encryptedPassword, out password);

    private static string? EncryptPassword(string? password) => CodabixPasswordSecurity.Instance.EncryptPassword(password);

    // ServerAddress is "mqtt.tcp://host:port" (the port 1883 when it is left out).
    public string BrokerIpAddress => GetBrokerUri().Host;

    public int GetBrokerPort()
    {
        var uri = GetBrokerUri();
        return uri.IsDefaultPort || uri.Port < 0 ? 1883 : uri.Port;
    }

    private Uri GetBrokerUri()
    {
        var address = string.IsNullOrWhiteSpace(ServerAddress) ? "mqtt.tcp://localhost:1883" : ServerAddress!;
        return new Uri(address.Contains("://") ? address : "mqtt.tcp://" + address);
    }
}

internal static class TransportEntityExtensions
{
    public static TimeSpan GetCommunicationTimeout(this TransportEntity transport) => TimeSpan.FromMilliseconds(transport.ConnectTimeout);

    public static TimeSpan GetKeepAlivePeriod(this TransportEntity transport) => TimeSpan.FromMilliseconds(transport.KeepAlivePeriod);
}

partial class MqttDeviceChannel
{
    public MqttDeviceChannel()
    {
    }

    internal MqttChannelSettings GetSettings() => (MqttChannelSettings)this.Settings;

    partial class MqttDataflowDriver
    {
        Task ICodabixDataflowDriver.StartupAsync(CancellationToken token) => this.ConnectAsync(token);

        Task ICodabixDataflowDriver.ShutdownAsync(CancellationToken token) => this.DisconnectAsync(token);

        private MqttClientOptions CreateOptions()
        {
            var settings = this._context.GetSettings();
            var application = settings.Application;
            var transport = settings.Transport;
            var security = settings.Security;

            var builder = new MqttClientOptionsBuilder()
                .WithTcpServer(application.BrokerIpAddress, application.GetBrokerPort())
                .WithTimeout(transport.GetCommunicationTimeout())
                .WithKeepAlivePeriod(transport.GetKeepAlivePeriod())
                .WithProtocolVersion((MqttProtocolVersion)transport.ProtocolVersion)
                .WithTlsOptions(tls => tls
                    .UseTls(security.UseTls)
                    .WithAllowUntrustedCertificates(security.AutoAcceptUntrustedCertificates)
                    .WithIgnoreCertificateChainErrors(security.IgnoreCertificateChainErrors)
                    .WithIgnoreCertificateRevocationErrors(security.IgnoreCertificateRevocationErrors));

            if (application.LoginType == LoginType.UserPassword)
                builder = builder.WithCredentials(application.LoginName, application.LoginPassword);

            return builder.Build();
        }

        private static (bool success, string reason) ToResult(MqttClientConnectResult result)
        {
            return result.ResultCode == MqttClientConnectResultCode.Success
                ? (true, null)
                : (false, string.IsNullOrEmpty(result.ReasonString) ? result.ResultCode.ToString() : result.ReasonString);
        }

        private Task OnMessage(MqttApplicationMessageReceivedEventArgs args)
        {
            this._cache.Enqueue((args.ApplicationMessage.Topic, args.ApplicationMessage.ConvertPayloadToString()));
            this._synchronizer.Release();
            return Task.CompletedTask;
        }

        public async Task<IEnumerable<(bool failed, string message, string topic)>> SubscribeAsync(IEnumerable<string> topics, CancellationToken token)
        {
            await this.WaitForConnection(token).ConfigureAwait(false);

            var builder = new MqttClientSubscribeOptionsBuilder();
            foreach (var topic in topics)
                builder.WithTopicFilter(topic, this._qos);

            var result = await this._client.SubscribeAsync(builder.Build(), token).ConfigureAwait(false);
            return result.Items.Select(item => ((int)item.ResultCode > (int)MqttClientSubscribeResultCode.GrantedQoS2,
                item.ResultCode.ToString(), item.TopicFilter.Topic)).ToList();
        }

        // A received message when one is waiting; otherwise waits a moment for the next one and answers false (the caller asks again).
        public Task<bool> TryReceiveMessageAsync(CancellationToken token, out (string topic, string message) message)
        {
            if (this._synchronizer.Wait(0) && this._cache.TryDequeue(out message))
                return Task.FromResult(true);

            message = default;
            return this.WaitForMessageAsync(token);
        }

        private async Task<bool> WaitForMessageAsync(CancellationToken token)
        {
            if (await this._synchronizer.WaitAsync(100, token).ConfigureAwait(false))
                this._synchronizer.Release();

            return false;
        }

        public async Task<(bool success, string error, MqttClientPublishResult result)> TryWriteValueAsync((string topic, string payload) value, CancellationToken token)
        {
            try
            {
                await this.WaitForConnection(token).ConfigureAwait(false);

                var message = new MqttApplicationMessageBuilder()
                    .WithTopic(value.topic)
                    .WithPayload(value.payload)
                    .WithPayloadFormatIndicator(this._client.Options.ProtocolVersion == MqttProtocolVersion.V500 ? MqttPayloadFormatIndicator.CharacterData : MqttPayloadFormatIndicator.Unspecified)
                    .WithQualityOfServiceLevel(this._qos)
                    .Build();

                var result = await this._client.PublishAsync(message, token).ConfigureAwait(false);
                return (result.IsSuccess, result.IsSuccess ? null : string.IsNullOrEmpty(result.ReasonString) ? result.ReasonCode.ToString() : result.ReasonString, result);
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                return (false, ex.Message, null);
            }
        }

        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (this._lock)
                {
                    this._client?.Dispose();
                    this._client = null;
                }
            }
        }
    }

    partial class MqttDataContext
    {
        public static MqttDataContext Create(MqttDeviceChannel channel) => new MqttDataContext(channel);

        public static MqttDataContext Get(CodabixDataContext context) => (MqttDataContext)context;

        public static (MqttDataflowDriver driver, ReadOnlyDictionary<string, ModuleVariable.VariableSummary[]> topics) FromContext(CodabixDataContext context)
        {
            var data = Get(context);
            return ((MqttDataflowDriver)data._driver, data._topics);
        }

        public MqttChannelSettings GetSettings() => this._settings;

        public ReadOnlyDictionary<string, ModuleVariable.VariableSummary[]> GetTopics() => this._topics;

        public ICodabixNodeService GetNodeService() => this._channel.Binding.Service.NodeService;

        public void GetAddressImages(out MqttDataflowDriver driver, out ReadOnlyDictionary<string, ModuleVariable.VariableSummary[]> topics,
            out ReadOnlyDictionary<ICodabixNode, ModuleVariable.VariableSummary> nodes)
        {
            (driver, topics, nodes) = ((MqttDataflowDriver)this._driver, this._topics, this._nodes);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                ((IDisposable)this._driver).Dispose();

            base.Dispose(disposing);
        }
    }
}

partial class NodeWriteProcessor
{
    private static string EncodeByteData(CodabixNodeValue value) => MqttBridge.GetPayloadText(value);

    private static CodabixNodeValueStatus? EncodeByteData(bool isSucceed, string error) =>
        isSucceed ? null : new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, error);

    private static void CompleteWriteRequest(CodabixNodeRequest.WriteValues writeValues, CodabixNodeValueStatus?[] statuses) => writeValues.Respond(statuses);
}

partial class NodeValueProvider
{
    private static CodabixNodeValue GetPublishValue(string payload, string? path) => ModuleVariable.VariableSummary.GetNextValueFunction(payload)();
}
