/*
 * Keeps one MQTT client connection for the dataflow driver. CreateClient builds a new client under
 * _lock when none is connected, attaches the connect, disconnect and message handlers, and
 * connects outside the lock. ConnectAsync and DisconnectAsync turn the (success, reason) results
 * into a CodabixDataflowException. Each successful connect releases _semaphore, which
 * WaitForConnection waits on while the client is down. OnDisconnect logs the loss, tears the
 * client down through Disconnect, and clears the field only if it still holds the client that
 * dropped.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Codabix.ComponentModel.Dataflow;
using Codabix.EntityModel;
using MQTTnet;
using MQTTnet.Protocol;
using Lorvirix;

partial class MqttDeviceChannel
{
    public sealed partial class MqttDataflowDriver: ICodabixDataflowDriver, IDisposable
    {
        /// <summary>
        /// Starts at zero; OnConnect adds one count per connect, and WaitForConnection takes one
        /// only when the client is not yet connected.
        /// </summary>
        private readonly SemaphoreSlim _semaphore;

        private readonly SemaphoreSlim _synchronizer;

        private readonly MqttDataContext _context;
        private readonly ConcurrentQueue<(String topic, String message)> _cache;

        private readonly MqttQualityOfServiceLevel _qos;

        /// <summary>
        /// Guards the _client reference only; connect and disconnect calls run outside it because
        /// they are awaited.
        /// </summary>
        private readonly Object _lock;

        /// <summary>
        /// Null before the first CreateClient and again after a disconnect removes the client.
        /// </summary>
        private IMqttClient _client;

        public MqttDataflowDriver(MqttDataContext context)
        {
            Guard.DenyNull(context, nameof(context));

            this._context = context;

            var settings = this._context.GetSettings().Application;
            // A plain cast, so the setting's number must match a MqttQualityOfServiceLevel member
            // (0, 1 or 2).
            this._qos = (MqttQualityOfServiceLevel)settings.SubscriptionQoS;

            this._semaphore = new SemaphoreSlim(0);
            this._synchronizer = new SemaphoreSlim(0);

            this._cache = new ConcurrentQueue<(String topic, String message)>();

            this._lock = new Object();

            this._client = null;
        }

        public Boolean IsReady
        {
            get
            {
                lock (this._lock)
                {
                    // A missing client counts as not ready instead of throwing.
                    return this._client?.IsConnected ?? false;
                }
            }
        }

        public async Task ConnectAsync(CancellationToken token)
        {
            var (success, reason) = await this.CreateClient(token).ConfigureAwait(false);
            if (!success)
                throw new CodabixDataflowException(reason);
        }

        public async Task DisconnectAsync(CancellationToken token)
        {
            var (success, reason) = await this.Disconnect(token).ConfigureAwait(false);
            if (!success)
                throw new CodabixDataflowException(reason);
        }

        private async Task WaitForConnection(CancellationToken token)
        {
            IMqttClient client;
            lock (this._lock)
            {
                client = this._client;
            }

            // Calling this before CreateClient has made a client is an error.
            if (client == null)
                throw new InvalidOperationException();

            if (!client.IsConnected)
                await this._semaphore.WaitAsync(token).ConfigureAwait(false);
        }

        private async Task<(Boolean success, String reason)> CreateClient(CancellationToken token)
        {
            var client_changed = false;
            lock (this._lock)
            {
                // A connected client is kept as is; a missing or dropped one is disposed and
                // replaced.
                if (this._client == null || !this._client.IsConnected)
                {
                    this._client?.Dispose();
                    this._client = new MqttClientFactory().CreateMqttClient();
                    // Handlers are attached before ConnectAsync so that OnConnect runs for this
                    // very connect.
                    this._client.ConnectedAsync += this.OnConnect;
                    this._client.DisconnectedAsync += this.OnDisconnect;
                    this._client.ApplicationMessageReceivedAsync += this.OnMessage;

                    client_changed = true;
                }
            }

            if (client_changed)
            {
                this._context.Logger?.LogInformation(Resources.Channel_StartingBuffer);

                var options = this.CreateOptions();

                // Awaited outside the lock, since a lock cannot be held across an await.
                var result = await this._client.ConnectAsync(options, token).ConfigureAwait(false);
                return ToResult(result);
            }
            else
            {
                // A connected client already existed, so no connect happened; ConnectAsync then
                // throws with a null reason.
                return (false, null);
            }
        }

        private async Task<(Boolean success, String reason)> Disconnect(CancellationToken token)
        {
            IMqttClient client;
            lock (this._lock)
            {
                client = this._client;
            }

            if (client != null)
            {
                this._context.Logger?.LogWarning(Resources.Channel_StoppingBuffer);

                var options = new MqttClientDisconnectOptions();
                await client.DisconnectAsync(options, token).ConfigureAwait(false);

                lock (this._lock)
                {
                    // Checked again under the lock because another call may have replaced or
                    // removed the client during the await; only a still-disconnected client is
                    // disposed.
                    if (this._client != null && !this._client.IsConnected)
                    {
                        this._client.Dispose();
                        this._client = null;
                    }
                }
            }

            // Success means no client is held any more.
            return (this._client == null, null);
        }

        private async Task OnConnect(MqttClientConnectedEventArgs args)
        {
            if (this._context.Logger != null)
                await this._context.Logger.LogInformationAsync(Resources.Channel_StartedBuffer);

            // Lets one waiter in WaitForConnection continue.
            this._semaphore.Release();
        }

        private async Task OnDisconnect(MqttClientDisconnectedEventArgs args)
        {
            if (this._context.Logger != null)
                await this._context.Logger.LogErrorAsync(Resources.Channel_BufferConnectionLost);

            // Captured before Disconnect so the check below can tell whether CreateClient put a
            // newer client in place meanwhile.
            IMqttClient client;
            lock (this._lock)
            {
                client = this._client;
            }

            await this.Disconnect(this._context.CancelToken);

            lock (this._lock)
            {
                // Clears the field only for the dropped client, so a fresh client is never lost.
                if (ReferenceEquals(this._client, client))
                    this._client = null;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
