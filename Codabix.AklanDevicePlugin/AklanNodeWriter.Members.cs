using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Aklan;
using Codabix;
using Codabix.AklanDevicePlugin;
using Codabix.EntityModel;
using Lorvirix;

internal sealed partial class AklanNodeWriter
{
    /// <summary>A device's writer: the transmit buffer node's writes are sent through the AKLAN server.</summary>
    public Int32 Level => 0;

    /// <summary>Takes the channel's settings and endpoints, registers the writer on the transmit buffer and starts the threads.</summary>
    public void Start()
    {
        using (_NodeService.EnterLock(CodabixNodeLockMode.Write))
        {
            _DeviceChannel.Settings.Load();
            _Settings = new AklanChannelSettings.AklanChannelSettingsSnapshot((AklanChannelSettings)_DeviceChannel.Settings);
            var endpoints = _DeviceChannel.Endpoints!;
            _MessageWritableEndpoint = new EndpointMessage.EndpointPayload(endpoints.Receive!);
            _DataRequestWritableEndpoint = new EndpointMessage.EndpointPayload(endpoints.Transmit!);
            _DataRequestWritableEndpoint.GetBufferNode()?.RegisterWriter(this);
        }
        _MessageContextsToWrite = new();
        _DataRequestValueStatusCallbacks = new();
        _Running = true;
        _WorkerThread.Start();
        _AklanMessageLoopThread.Start();
    }

    /// <summary>Stops the threads (the channel stops under the engine's node lock, which the worker may wait for: it is awaited at most 5 s).</summary>
    public void Stop()
    {
        _Running = false;
        _ProcessorCancellationTokenSource.Cancel();
        _MessageLoopNotificationSemaphore.Release();
        _WorkerNotificationSemaphore.Release();
        _AklanMessageLoopThread.Join();
        _WorkerThread.Join(5000);
        using (_NodeService.EnterLock(CodabixNodeLockMode.Write))
            _DataRequestWritableEndpoint?.GetBufferNode()?.UnregisterWriter(this);
    }

    public Task<IReadOnlyList<CodabixNodeValueStatus?>> WriteValuesAsync(IReadOnlyList<CodabixWriteNodeValueTuple> valueTuples)
    {
        if (valueTuples is null)
            throw new ArgumentNullException(nameof(valueTuples));

        var bufferNode = _DataRequestWritableEndpoint?.GetBufferNode();
        var statuses = new CodabixNodeValueStatus?[valueTuples.Count];
        var messages = new List<(QueuedEndpointMessage, String)>();
        var positions = new List<Int32>();
        for (var i = 0; i < valueTuples.Count; i++)
        {
            var tuple = valueTuples[i];
            if (bufferNode is null || tuple.Node != bufferNode)
                continue;
            if (!_Running)
            {
                statuses[i] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, "The channel is not running.");
                continue;
            }
            var buffer = Convert.ToString(tuple.Value?.Value, CultureInfo.InvariantCulture) ?? String.Empty;
            messages.Add((new QueuedEndpointMessage(new EndpointMessage.EndpointAddress(_DataRequestWritableEndpoint!, buffer)), tuple.Node.Name));
            positions.Add(i);
        }
        if (messages.Count == 0)
            return Task.FromResult<IReadOnlyList<CodabixNodeValueStatus?>>(statuses);

        var completion = new TaskCompletionSource<IReadOnlyList<CodabixNodeValueStatus?>>(TaskCreationOptions.RunContinuationsAsynchronously);
        _DataRequestValueStatusCallbacks!.Enqueue((messages.ToArray(), sent =>
        {
            for (var j = 0; j < sent.Count; j++)
                statuses[positions[j]] = sent[j];
            completion.SetResult(statuses);
        }));
        _MessageLoopNotificationSemaphore.Release();
        return completion.Task;
    }

    /// <summary>Writes the messages and data requests received and the server's status into the receive endpoint's nodes and the channel's status.</summary>
    private void DoWork()
    {
        while (true)
        {
            _WorkerNotificationSemaphore.Wait();
            while (_MessageContextsToWrite!.TryDequeue(out var update))
            {
                try
                {
                    var address = update.GetAddress();
                    if (address is not null)
                        this.WriteReceived(address);
                    else
                        _DeviceChannel.Status.Update(update.GetConnectionState() == AklanConnectionState.Online ? 1 : update.GetSeverity() == CodabixEntityStatusSeverity.Moderate ? 0 : -1, update.GetMessage());
                }
                catch (Exception ex) when (ex.CanCatch())
                {
                    CodabixRuntimeLog.Log($"AKLAN channel '{_DeviceChannel.Name}': {ex.Message}", CodabixRuntimeLogCategory.Error);
                }
            }
            if (!_Running)
                return;
        }
    }

    private void WriteReceived(EndpointMessage.EndpointAddress address)
    {
        var endpoint = _MessageWritableEndpoint!;
        var values = new List<CodabixWriteNodeValueTuple>();
        foreach (var (node, value) in new[] { (endpoint.GetChannelNode(), address.GetChannel()), (endpoint.GetVCodeNode(), address.GetVCode()), (endpoint.GetBufferNode(), address.GetBuffer()) })
        {
            if (node is not null)
                values.Add(new CodabixWriteNodeValueTuple(node, new CodabixNodeValue(value)));
        }
        using (var nodeLock = _NodeService.EnterLock(CodabixNodeLockMode.Write))
            nodeLock.WriteNodeValues(values);
    }

    /// <summary>Opens the AKLAN server (unless the licence volume is exceeded) and sends the queued transmit writes until the writer stops.</summary>
    private void DoAklanMessageLoop()
    {
        String? refusal = null;
        if (_LicensedTransmitCount.HasValue)
        {
            _Locked = true;
            refusal = $"Free-use license exceeded, device is limited by one. (count = {_LicensedTransmitCount.Value})";
            this.Enqueue(new QueuedStatusUpdate(AklanConnectionState.Locked, refusal, CodabixEntityStatusSeverity.High));
        }
        else
        {
            var host = new AklanSComHost(new AkLanSzComV2Lib.AklanSComClass());
            host.MessageReceived += (sender, e) => this.Enqueue(new QueuedStatusUpdate(new EndpointMessage.EndpointAddress(e)));
            host.DataRequestReceived += (sender, e) => this.Enqueue(new QueuedStatusUpdate(new EndpointMessage.EndpointAddress(e)));
            host.ConnectionStateChanged += (sender, e) => this.Enqueue(new QueuedStatusUpdate(e.GetConnectionState(), e.GetConnectionState() + ": " + e.GetMessage(),
                e.GetConnectionState() is AklanConnectionState.Online or AklanConnectionState.OnlineSpool ? CodabixEntityStatusSeverity.Moderate : CodabixEntityStatusSeverity.High));
            try
            {
                host.Open(_Settings!);
                _SComHost = host;
            }
            catch (Exception ex) when (ex.CanCatch())
            {
                host.Dispose();
                refusal = "The AKLAN server could not be opened: " + ex.Message;
                this.Enqueue(new QueuedStatusUpdate(AklanConnectionState.Closed, refusal, CodabixEntityStatusSeverity.High));
            }
        }

        while (_Running)
        {
            _MessageLoopNotificationSemaphore.Wait();
            while (_DataRequestValueStatusCallbacks!.TryDequeue(out var item))
            {
                var (messages, callback) = item;
                var statuses = new CodabixNodeValueStatus?[messages.Length];
                for (var i = 0; i < messages.Length; i++)
                {
                    try
                    {
                        var host = _SComHost ?? throw new InvalidOperationException(refusal);
                        host.Send(_Settings!.GetTransmitFunctionConfiguration(), messages[i].Item1.GetAddress()!);
                        statuses[i] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Good, null);
                    }
                    catch (Exception ex) when (ex.CanCatch())
                    {
                        statuses[i] = new CodabixNodeValueStatus(CodabixNodeValueStatusCode.Bad, ex.Message);
                        CodabixRuntimeLog.Log($"AKLAN channel '{_DeviceChannel.Name}': '{messages[i].Item2}' not sent: {ex.Message}", CodabixRuntimeLogCategory.Error);
                    }
                }
                callback(statuses);
            }
        }
        _SComHost?.Dispose();
        _SComHost = null;
    }

    private void Enqueue(QueuedStatusUpdate update)
    {
        _MessageContextsToWrite!.Enqueue(update);
        _WorkerNotificationSemaphore.Release();
    }

    private sealed partial class QueuedEndpointMessage
    {
        private void SetAddress(EndpointMessage.EndpointAddress address) => _Address = address;

        public EndpointMessage.EndpointAddress? GetAddress() => _Address;
    }

    private sealed partial class QueuedStatusUpdate
    {
        private void SetAddress(EndpointMessage.EndpointAddress address) => _Address = address;
        private void SetConnectionState(AklanConnectionState connectionState) => _ConnectionState = connectionState;
        private void SetMessage(String message) => _Message = message;
        private void SetSeverity(CodabixEntityStatusSeverity severity) => _Severity = severity;

        public EndpointMessage.EndpointAddress? GetAddress() => _Address;
        public AklanConnectionState? GetConnectionState() => _ConnectionState;
        public String? GetMessage() => _Message;
        public CodabixEntityStatusSeverity? GetSeverity() => _Severity;
    }
}
